/*
 * Pairs a bought decoration or a sale price with a palace snapshot.
 */
namespace LastHero.Network.Data.Shop
{
    public class BuyDecorationData
    {
        public DecorationItemData decoration;
        
        public PalaceData palace;
    }
    
    public class SellDecorationData
    {
        public CurrencyAmount price;
        
        public PalaceData palace;
    }
}
