/*
 * Serializable hero record with optional resource and mission ids plus a parameters map.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;

namespace Network.Data.Warcamp
{
    [Serializable]
    public class HeroData
    {
        public string heroId;
        
        [CanBeNull]
        public string resourceId;

        [CanBeNull]
        public string missionId;
        
        public Dictionary<string, string> parameters;

        /// <summary>
        /// Ready only with a resourceId and no assigned missionId.
        /// </summary>
        public bool IsReadyToMission()
        {
            return resourceId != null && missionId == null;
        }
    }
}
