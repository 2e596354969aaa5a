/*
 * Pairs the currencies withdrawn for a chest with its chest reward data.
 */
using LastHero.Network.Data;

namespace Network.Data
{
    public class BuyChestData
    {
        public CurrencyAmount[] currenciesWithdrawn;
        public ChestRewardData reward;
    }
}
