/*
 * Bundles a workbench with the items and currency rewards collected from it.
 */
namespace LastHero.Network.Data
{
    public class WorkbenchCollectData
    {
        public WorkbenchData workbench;
        public ItemData[] collectedItems;
        public CurrencyAmount[] collectedReward;
    }
}
