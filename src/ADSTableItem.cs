/*
 * Holds the ad reward settings for one asset: cooldown, video limit and time reward for mission
 * speedups, cooldown, video limit and currency reward for market crystals, and a daily bonus
 * multiplier.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

[CreateAssetMenu(menuName = "Formula/ADS table")]
public class ADSTableItem : IdentifiableScriptable {
    [Serializable]
    public class ADSMapEntry {
        public int cooldownTime;
        public int videoLimit;
        public int timeReward;
    }
    [Serializable]
    public class ADSMarketEntry {
        public int cooldownTime;
        public int videoLimit;
        public CurrencyAmount currencyReward;
    }
    [Serializable]
    public class ADSBonusEntry {
        public float dailyBonusMultiplier;
    }
    public ADSMapEntry MissionSpeedup;
    public ADSMarketEntry MarketCrystal;
    public ADSBonusEntry BonusMultiplier;
}
