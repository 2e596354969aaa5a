/*
 * Drives the palace market by tapping named UI objects and checks each outcome twice: in the
 * session's screen lines and in the server's account. Each test first calls OpenMarket, which
 * waits for the palace scene and an interactable MarketButton, taps it, and waits for the market
 * window to open. The static Economy class reads and rewrites the server's wallet, tells whether
 * the first window found of a type has reached its Opened stage, and compares the HUD to the
 * wallet. The player starts with 50 crystals unless prepare changes the wallet.
 */
using System.Collections.Generic;
using System.Linq;
using GameServer;
using IAP;
using LastHero.Network.Data;
using LastHero.Start;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

// The palace market's jobs: chests, the rewarded video and the store's crystal packs.
public class EconomyMarketTests
{
    [Fact]
    public void ABoughtChestOpensTapByTapAndItsRewardsReachTheWallet()
    {
        using (var session = new Session())
        {
            OpenMarket(session);
            // Slot 1's chest costs 20 crystals; the crystal check at the end of the test relies on
            // this price.
            Assert.Contains("BuyChest1Text: 20 <sprite name=\"CRYSTAL\">", session.ScreenLines());

            session.Game.Tap("ChestInfo1");
            Assert.True(session.WaitUntil(() => Economy.Opened<ChestInfoWindow>()));
            Assert.Contains("ChestInfoName: Silver chest", session.ScreenLines());
            Assert.Contains("GoldRange: 100 - 200", session.ScreenLines());
            session.Game.Tap("ChestInfoCloseButton");

            session.Game.Tap("BuyChest1");
            Assert.True(session.WaitUntil(() => Economy.Opened<ChestOpenWindow>()));
            // Collects the item names shown after each tap; a name that stays on screen over
            // several taps is added once per tap.
            var shown = new List<string>();
            // Taps while the open window stays in its Opened stage. The cap of 20 taps ends the
            // loop if the window never leaves Opened, and the wait below then fails.
            for (var taps = 0; ChestOpenWindow.Instance.Stage == BaseWindow.ShowStage.Opened && taps < 20; taps++)
            {
                var chest = ChestOpenWindow.Instance.GetComponentInChildren<UIChest>();
                Assert.True(session.WaitUntil(() => !chest.IsAnimating));
                shown.AddRange(session.ScreenLines().Where(line => line.StartsWith("ItemName: ")));
                session.Game.Tap("ChestTapButton");
            }
            Assert.True(session.WaitUntil(() => Game.Find("ChestOpenWindow") == null));

            // The silver chest always holds 100-200 gold; it cost 20 of the 50 crystals.
            var account = session.Server.Account;
            Assert.Contains("ItemName: Gold", shown);
            // The range 600 to 700 matches 500 starting gold plus the chest's 100 to 200. Crystals
            // are 50 - 20 = 30, and the upper bound of 35 allows up to 5 more from the chest.
            Assert.InRange(Economy.Amount(account, Currency.GOLD), 600, 700);
            Assert.InRange(Economy.Amount(account, Currency.CRYSTAL), 30, 35);
            // The HUD can lag behind the server, so it is polled rather than read once.
            Assert.True(session.WaitUntil(() => Economy.HudShowsWallet(session)));
        }
    }

    // From level 1 every slot of the market holds a chest for sale, with its price and its content.
    [Fact]
    public void EverySlotOffersAChestFromLevelOne()
    {
        using (var session = new Session())
        {
            OpenMarket(session);
            foreach (var (slot, chest, price) in new[] { (1, "Silver chest", 20), (2, "Golden chest", 60) })
            {
                Assert.Contains("BuyChest" + slot + "Text: " + price + " <sprite name=\"CRYSTAL\">", session.ScreenLines());
                session.Game.Tap("ChestInfo" + slot);
                Assert.True(session.WaitUntil(() => Economy.Opened<ChestInfoWindow>()));
                Assert.Contains("ChestInfoName: " + chest, session.ScreenLines());
                session.Game.Tap("ChestInfoCloseButton");
                // This wait is needed because Economy.Opened checks only the first ChestInfoWindow
                // found, so a window still open from slot 1 could pass the check for slot 2.
                Assert.True(session.WaitUntil(() => Game.Find("ChestInfoWindow") == null));
            }
            // Opening the info windows for both slots must log no NullReferenceException, even
            // when the screen lines look right.
            Assert.DoesNotContain(session.Game.Log, line => line.Contains("NullReferenceException"));
        }
    }

    [Fact]
    public void AChestThePlayerCannotPayForCannotBeBought()
    {
        // The wallet is cut to 10 crystals before boot, which is below both chest prices of 20 and
        // 60.
        using (var session = new Session(prepare: server => Economy.SetAmount(server.Account, Currency.CRYSTAL, 10)))
        {
            OpenMarket(session);
            // Slot 2's chest costs 60 crystals, so its buy button starts disabled.
            Assert.False(Game.Find("BuyChest2").GetComponent<Button>().interactable);

            // Tapping the disabled button and running 30 frames must open no window, send no
            // buychest request and leave the wallet at 10 crystals.
            session.Game.Tap("BuyChest2");
            session.Game.Frames(30);
            Assert.Null(Game.Find("ChestOpenWindow"));
            Assert.DoesNotContain(session.Requests, request => request.Contains("market/buychest"));
            Assert.Equal(10, Economy.Amount(session.Server.Account, Currency.CRYSTAL));
        }
    }

    [Fact]
    public void AWatchedMarketVideoGivesItsCrystals()
    {
        using (var session = new Session())
        {
            OpenMarket(session);
            Assert.Contains("VideoCrystals: 5", session.ScreenLines());

            session.Game.Tap("VideoButton");
            // Waits until the server's ads.marketAvail reads 2. It then expects 50 + 5 = 55
            // crystals, first on the server and then on screen once the HUD refreshes.
            Assert.True(session.WaitUntil(() => session.Server.Account.ads.marketAvail == 2));
            Assert.Equal(55, Economy.Amount(session.Server.Account, Currency.CRYSTAL));
            Assert.True(session.WaitUntil(() => session.ScreenLines().Contains("Crystals: 55")));
        }
    }

    [Fact]
    public void ACrystalPackIsCreditedOnlyWhenTheStorePays()
    {
        using (var session = new Session())
        {
            OpenMarket(session);
            Assert.Contains("CrystalsFewPrice: $0.99", session.ScreenLines());
            Assert.Contains("CrystalsFewCrystals: 50", session.ScreenLines());

            // No purchase has been approved yet, so this first tap must not call the server's /iap
            // route and must leave the 50 crystals unchanged.
            session.Game.Tap("BuyCrystalsFew");
            Assert.True(session.WaitUntil(() => MyIAPManager.IsPurchasingAvailable && Game.Find("LoadingWindow") == null));
            Assert.DoesNotContain(session.Requests, request => request.Contains("/iap "));
            Assert.Equal(50, Economy.Amount(session.Server.Account, Currency.CRYSTAL));

            // Approves the next purchase with this receipt. The second tap then buys the
            // few-crystals pack, and the server credits 50 + 50 = 100.
            UnityPurchasing.TestApproveNextPurchase("{\"Store\":\"GooglePlay\",\"TransactionID\":\"GPA.1\",\"Payload\":\"lasthero.crystals.few\"}");
            session.Game.Tap("BuyCrystalsFew");
            Assert.True(session.WaitUntil(() => Economy.Amount(session.Server.Account, Currency.CRYSTAL) == 100));
            Assert.True(session.WaitUntil(() => session.ScreenLines().Contains("Crystals: 100") && Game.Find("LoadingWindow") == null));
        }
    }

    /// <summary>
    /// Every market test starts here. It fails unless the market button becomes interactable and
    /// the market window reaches its Opened stage.
    /// </summary>
    static void OpenMarket(Session session)
    {
        session.WaitFor("PalaceScene");
        Assert.True(session.WaitUntil(() => Game.Find("MarketButton").GetComponent<Button>().interactable));
        session.Game.Tap("MarketButton");
        Assert.True(session.WaitUntil(() => Economy.Opened<UI.Windows.Market.MarketWindow>()));
    }
}

// What the economy's tests share: the server's wallet and the windows' state.
static class Economy
{
    /// <summary>
    /// Sums every wallet entry of that currency, so duplicate entries add up and a missing currency
    /// gives 0.
    /// </summary>
    public static long Amount(Account account, Currency currency)
    {
        return account.wallet.Where(c => c.name == currency).Sum(c => c.amount);
    }

    /// <summary>
    /// Removes every entry of the currency first, so the wallet ends with exactly one entry holding
    /// amount.
    /// </summary>
    public static void SetAmount(Account account, Currency currency, long amount)
    {
        account.wallet.RemoveAll(c => c.name == currency);
        account.wallet.Add(new CurrencyAmount(currency, amount));
    }

    /// <summary>
    /// Only the first window of type T that is found gets checked. The result is false when none
    /// exists or when its Stage is anything other than Opened.
    /// </summary>
    public static bool Opened<T>() where T : BaseWindow
    {
        var window = Object.FindObjectsOfType<T>().FirstOrDefault();
        return window != null && window.Stage == BaseWindow.ShowStage.Opened;
    }

    // The HUD shows the server's gold and crystals.
    public static bool HudShowsWallet(Session session)
    {
        // Compares against the server's amounts at the moment of the call, so after a change this
        // is true only once the HUD has caught up.
        var screen = session.ScreenLines();
        return screen.Contains("Gold: " + Amount(session.Server.Account, Currency.GOLD))
               && screen.Contains("Crystals: " + Amount(session.Server.Account, Currency.CRYSTAL));
    }
}
