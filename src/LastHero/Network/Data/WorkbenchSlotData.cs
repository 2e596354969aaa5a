/*
 * A production slot holding a resource id and a finish time; it is complete once server time
 * reaches completeAt.
 */
using System;

namespace LastHero.Network.Data
{
    public class WorkbenchSlotData
    {
        public DateTime completeAt;

        public string resourceId;
        
        /// <summary>
        /// UNITY-0-ONLY
        /// </summary>
        [NonSerialized]
        public bool isLocked;

        public bool IsComplete => completeAt <= NetworkManager.ServerTime;
    }
}
