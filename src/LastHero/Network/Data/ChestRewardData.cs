/*
 * One chest's rewards: currency amounts and resource items, keyed by chestId.
 */
namespace LastHero.Network.Data
{
    public class ChestRewardData
    {
        public string chestId;
        public CurrencyAmount[] currencyReward;
        public ItemData[] resourceReward;
    }
}
