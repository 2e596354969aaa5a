/*
 * Ad state and ad reward replies: remaining counts, cooldowns and rewards for mission speedups and
 * the market, plus replies pairing an updated mission or reward with fresh ad state.
 */
using System;
using LastHero.Network;
using LastHero.Network.Data;
using Newtonsoft.Json;
using Network.Data.Map;

namespace Network.Data
{
    public class ADSData
    {
        public int missionsAvail;
        public DateTime missionsCooldown;
        /// <summary>
        /// The battle timer passes this to SecondsToMinutesShort for the video label.
        /// </summary>
        public int missionReward;

        public int marketAvail;
        public DateTime marketCooldown;
        public CurrencyAmount marketReward;
    }

    public class ADSMissionSpeedupData
    {
        public MissionData updatedMission;
        public ADSData ads;
    }

    public class ADSMarketData
    {
        public CurrencyAmount reward;
        public ADSData ads;
    }

    public class ADSMissionChestData
    {
        public MissionData updatedMission;
        public ChestRewardData chestReward;
    }
}
