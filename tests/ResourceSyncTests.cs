using System.Linq;
using IAP;
using LastHero.Start;
using UnityEngine.UI;
using Xunit;

// Job 2 of the start: after loading, the chests, the IAP table and the workbenches take the server's values.
public class ResourceSyncTests
{
    [Fact]
    public void ChestsIapTableAndWorkbenchesTakeTheServersValuesAfterLoading()
    {
        using (var session = new Session())
        {
            // The content ships the values the server has; spoil them here so only the sync can mend them.
            var chest = UniformItemDatabase.Instance.ChestDatabase.Items.First();
            var workbench = UniformItemDatabase.Instance.Workbenches.workbenches.First();
            var chestPrice = chest.Price;
            var workbenchPrice = workbench.Price;
            chest.Price = new CurrencyAmount(Currency.CRYSTAL, 999999);
            workbench.Price = new CurrencyAmount(Currency.CRYSTAL, 999999);

            session.WaitFor("PalaceScene");
            // The IAP table counts as synced once purchasing is available.
            session.WaitUntil(() => chest.Price.Equals(chestPrice) && workbench.Price.Equals(workbenchPrice) && MyIAPManager.IsPurchasingAvailable);

            Assert.Equal(chestPrice, chest.Price);
            Assert.Equal(workbenchPrice, workbench.Price);
            Assert.True(MyIAPManager.IsPurchasingAvailable);
            Assert.True(Game.Find("MarketButton").GetComponent<Button>().interactable);
            // Every resource database request must have been answered with 200, not only the ones
            // the checks above rely on.
            Assert.All(session.Requests.Where(r => r.Contains("/resourcedb/")), r => Assert.EndsWith(" 200", r));
        }
    }
}
