/*
 * Tracks one map mission's timers and completion count and derives its state from
 * NetworkManager.ServerTime: in cooldown, in progress while timeComplete is set, completed once
 * past it, playable, or a one-time mission already used up.
 */
using System;
using LastHero.Network;
using Newtonsoft.Json;
using UnityEngine;

namespace Network.Data.Map
{
    [Serializable]
    public class MissionData
    {
        public string groupId;

        public int variantId;

        public string chestId;

        public DateTime timeCollected;

        public DateTime timeCooldown;

        /// <summary>
        /// null means not in progress
        /// </summary>
        public DateTime? timeComplete;

        public int timesComplete;

        /// <summary>
        /// One time bounty mission
        /// </summary>
        public bool isDisposable;

        public bool haveBonusChest;
        
        /// <summary>
        /// Playable only when out of cooldown, not in progress, and not a one-time mission that has
        /// been completed at least once.
        /// </summary>
        [JsonIgnore]
        public bool IsPlayable => !IsInCooldown && !IsInProgress && !isDisposableAndPassed;

        [JsonIgnore]
        public bool IsInCooldown => timeCooldown > NetworkManager.ServerTime;

        [JsonIgnore]
        public bool IsInProgress => timeComplete.HasValue;

        /// <summary>
        /// A finished mission still reports IsInProgress; IsCompleted also requires server time
        /// past timeComplete.
        /// </summary>
        [JsonIgnore]
        public bool IsCompleted => IsInProgress && timeComplete != null && NetworkManager.ServerTime > timeComplete;

        /// <summary>
        /// Clamped at zero, so a mission finished 10 s ago reports 0 rather than -10; a null
        /// timeComplete also gives 0.
        /// </summary>
        public int SecondsTillComplete()
        {
            if (timeComplete == null)
                return 0;

            var diff = timeComplete.Value - NetworkManager.ServerTime;
            return Math.Max(diff.TotalSecondsInt(), 0);
        }

        public bool isDisposableAndPassed => isDisposable && timesComplete > 0;

        public int GetTotalTime()
        {
            if (timeComplete == null || NetworkManager.ServerTime > timeComplete)
                return 0;

            return (timeComplete.Value - NetworkManager.ServerTime).TotalSecondsInt();
        }
    }
}
