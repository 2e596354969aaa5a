/*
 * Bundles a palace, currency rewards and palace constructor state into one object.
 */
namespace LastHero.Network.Data
{
    public class LevelupPalaceData
    {
        public PalaceData palace;
        public CurrencyAmount[] currencyReward;
        public PalaceConstructorData palaceConstructor;
    }
}
