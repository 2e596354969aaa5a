/*
 * Models a workbench in a room or in storage: its repair state, slot count, production queue and
 * gold reward, all judged against NetworkManager.ServerTime. Queue queries walk the slots and test
 * each WorkbenchSlotData.IsComplete. GetNotVisualizedReward turns the time since lastCollectTime
 * into gold using rates from UniformItemDatabase. WithStorage and WithRoom return new instances
 * instead of mutating this one, and the new instances share the same queue list.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace LastHero.Network.Data
{
    public class WorkbenchData : AbstractRoomItemData
    {
        public bool isRepaired;

        public int slots;

        public int level;

        public CurrencyAmount visualizedReward;
        
        public DateTime lastCollectTime;
        
        public List<WorkbenchSlotData> queue;
        
        
        /// <summary>
        /// Once set, IsQueueComplete returns true without rechecking; nothing here clears it, and
        /// instances built by WithStorage or WithRoom start with it false.
        /// </summary>
        [NonSerialized]
        private bool cachedComplete;

        /// <summary>
        /// Json.NET calls this private constructor, matching JSON keys to parameter names; id,
        /// roomId, resourceId and position go to the base class.
        /// </summary>
        [Newtonsoft.Json.JsonConstructor]
        private WorkbenchData(string id, string roomId, string resourceId, IVector2 position,
            bool isRepaired, int slots, int level, CurrencyAmount visualizedReward, DateTime lastCollectTime, List<WorkbenchSlotData> queue)
            : base(id, roomId, resourceId, position)
        {
            this.isRepaired = isRepaired;
            this.slots = slots;
            this.level = level;
            this.queue = queue;
            this.lastCollectTime = lastCollectTime;
            this.visualizedReward = visualizedReward;
        }

        /// <summary>
        /// A slot is free while the queue holds fewer entries than slots, so 2 queued of 3 leaves
        /// one free.
        /// </summary>
        public bool HaveFreeSlot()
        {
            return queue.Count < slots;
        }

        /// <summary>
        /// An empty queue counts as complete; the first all-complete result is cached, and later
        /// calls skip the scan.
        /// </summary>
        public bool IsQueueComplete
        {
            get
            {
                if (cachedComplete)
                    return true;

                foreach (var slot in queue)
                {
                    if (!slot.IsComplete)
                        return false;
                }

                cachedComplete = true;
                return true;
            }
        } 
        
        public bool IsWorking => !IsQueueComplete;

        public WorkbenchSlotData FirstNonComplete()
        {
            foreach (var slot in queue)
            {
                if (!slot.IsComplete)
                    return slot;
            }

            return null;
        }

        /// <summary>
        /// Counts only complete slots that are not locked on the client; the overload below ignores
        /// isLocked.
        /// </summary>
        public bool HaveProduced(string resId)
        {
            foreach (var slot in queue)
            {
                if (slot.resourceId == resId && slot.IsComplete && !slot.isLocked)
                    return true;
            }

            return false;
        }

        public bool HaveProduced()
        {
            foreach (var slot in queue)
            {
                if (slot.IsComplete)
                    return true;
            }

            return false;
        }

        public int ProducedCount()
        {
            int cnt = 0;
            foreach (var slot in queue)
            {
                if (slot.IsComplete)
                    cnt++;
            }

            return cnt;
        }

        public List<ResourceItem> ProducedResourceItems()
        {
            List<ResourceItem> res = new List<ResourceItem>();
            foreach (var slot in queue)
            {
                if (slot.IsComplete)
                {
                    var item = UniformItemDatabase.GetResource(slot.resourceId);
                    res.Add(item);
                }
            }

            return res;
        }

        /// <summary>
        /// Example: 101 s since lastCollectTime becomes 100 after the -1, and at 0.5 gold/s floors
        /// to 50, capped at GoldCapacity; minus 20 already visualized gives 30. An unrepaired
        /// workbench yields CurrencyAmount.Empty.
        /// </summary>
        public CurrencyAmount GetNotVisualizedReward()
        {
            if (!isRepaired)
                return CurrencyAmount.Empty;

            var wbItem = UniformItemDatabase.GetWorkbench(resourceId);
            var diff = (NetworkManager.ServerTime - lastCollectTime).TotalSecondsInt();
            // making -1 here to compensate round problems, because we want 
            // lazy collection.
            diff -= 1;
            if (diff < 0)
                diff = 0;
            int newProducedGold = Mathf.FloorToInt(diff * wbItem.GoldProduceSpeed);
            if (wbItem.GoldCapacity <= newProducedGold)
                newProducedGold = wbItem.GoldCapacity;
            long amount = newProducedGold - visualizedReward.amount;
            return new CurrencyAmount(Currency.GOLD, amount);
        }

        /// <summary>
        /// Same workbench with a null roomId and an unchanged position.
        /// </summary>
        public override AbstractRoomItemData WithStorage()
        {
            return new WorkbenchData(id, null, resourceId, position, isRepaired, slots, level, visualizedReward, lastCollectTime, queue);
        }

        public override AbstractRoomItemData WithRoom(string newRoomId, IVector2 newPos)
        {
            return new WorkbenchData(id, newRoomId, resourceId, newPos, isRepaired, slots, level, visualizedReward, lastCollectTime, queue);
        }

        /// <summary>
        /// Sums the seconds left on incomplete slots only, so slots finishing in 30 s and 90 s give
        /// 120.
        /// </summary>
        public int GetTotalTime()
        {
            var totalTime = 0;
            foreach (var slot in queue)
            {
                if (slot.IsComplete)
                    continue;
                
                var secLeft = (slot.completeAt - NetworkManager.ServerTime).TotalSecondsInt();
                totalTime += secLeft;
            }

            return totalTime;
        }
    }
    
    //ACTIONS
    
    public class WorkbenchEnqueueData
    {
        public WorkbenchData workbench;
        public List<ItemData> withdrawnItems;
    }
}
