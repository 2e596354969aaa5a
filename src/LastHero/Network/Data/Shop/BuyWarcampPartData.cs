/*
 * Defines message shapes for shop actions, each pairing its subject (a warcamp part, a workbench,
 * a hero or a price) with a PalaceData snapshot.
 */
using Network.Data.Warcamp;

namespace LastHero.Network.Data.Shop
{
    public class BuyWarcampPartData
    {
        public WarcampPartData part;
        public CurrencyAmount withdrawnCurrency;
        public ItemData[] withdrawnResources;
        public PalaceData palace;
    }
    
    public class RepairWorkbenchData
    {
        public WorkbenchData workbench;
        
        public PalaceData palace;
    }
    
    public class TrainHeroData
    {
        /// <summary>
        /// global:: selects the root Network namespace, because inside LastHero.Network.Data.Shop a
        /// bare Network prefix would bind to LastHero.Network.
        /// </summary>
        public global::Network.Data.Warcamp.HeroData hero;
        
        public PalaceData palace;
    }

    public class BuyWorkerData
    {
        public CurrencyAmount price;
        public PalaceData palace;
    }

    public class BuyStorageData
    {
        public CurrencyAmount price;
        public PalaceData palace;
    }

    public class BuyWorkbenchData
    {
        public CurrencyAmount price;
        public WorkbenchData workbench;
        public PalaceData palace;
    }
}
