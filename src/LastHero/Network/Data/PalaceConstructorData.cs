/*
 * Describes which rooms may be built or enabled next and turns that into NextRoomData offers, with
 * unique rooms handled separately from the plain paid room gated by nextRoomAvailable. The string
 * arrays are read without null checks, so they must be set before the properties or methods are
 * used.
 */
namespace LastHero.Network.Data
{
    public class PalaceConstructorData
    {
        public class NextRoomData
        {
            public bool isSimple;
            public string uniqueId;
            public string workbenchId;
            public CurrencyAmount price = CurrencyAmount.Empty;
        }

        public string[] uniqueRooms;

        public string[] requireEnableUniqueRooms;

        public string[] roomsWithWorkbenchToPlace;

        public bool nextRoomAvailable;

        public CurrencyAmount nextRoomPrice = CurrencyAmount.Empty;
        
        public bool IsForcedToBuild => uniqueRooms.Length > 0;
        public bool CanEnableRoom => requireEnableUniqueRooms.Length > 0;

        /// <summary>
        /// Returns null when no unique rooms remain, otherwise an offer for the first id in
        /// uniqueRooms with price left at CurrencyAmount.Empty.
        /// </summary>
        public NextRoomData GetNextUniqueRoom()
        {
            if (uniqueRooms.Length == 0)
                return null;

            if (uniqueRooms.Length > 0)
                return new NextRoomData()
                {
                    isSimple = false,
                    uniqueId = uniqueRooms[0]
                };
            
            return new NextRoomData()
            {
                isSimple = true,
                price = nextRoomPrice
            };
        }

        /// <summary>
        /// Ignores uniqueRooms and offers a simple room at nextRoomPrice whenever nextRoomAvailable
        /// is true.
        /// </summary>
        public NextRoomData GetNextRoomBuy()
        {
            if (!nextRoomAvailable)
                return null;

            return new NextRoomData()
            {
                isSimple = true,
                price = nextRoomPrice
            };
        }

        public string GetFirstRoomIdToEnable()
        {
            if (requireEnableUniqueRooms.Length == 0) 
                return null;
            
            return requireEnableUniqueRooms[0];
        }
    }
}
