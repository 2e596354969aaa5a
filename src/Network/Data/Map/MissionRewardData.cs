/*
 * Three mission message shapes: a reward with heroes, chest reward, updated mission and palace; a
 * start with locked heroes and withdrawn resources; and a speed-up with withdrawn currencies.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Network.Data.Map
{
    [Serializable]
    public class MissionRewardData
    {
        public int oldVariantId;

        public List<Warcamp.HeroData> heroes;

        public LastHero.Network.Data.ChestRewardData chestReward;
        
        public MissionData updatedMission;

        public LastHero.Network.Data.PalaceData palace;
    }
    
    [Serializable]
    public class MissionStartData
    {
        public MissionData updatedMission;
        public List<Warcamp.HeroData> heroesLocked;
        public LastHero.Network.Data.ItemData[] resourcesWithdrawn;
    }
    
    public class MissionSpeedupData
    {
        public MissionData updatedMission;
        public CurrencyAmount[] currenciesWithdrawn;
    }
}
