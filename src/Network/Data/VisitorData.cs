/*
 * Describes a visitor's wallet, requested resource ids and visit window, with copy helpers that
 * drop the resource or empty the wallet. The readonly index and resourceId are set only through
 * the constructor, which Json.NET also uses, so changing them means building a new instance.
 */
using System;
using System.Collections.Generic;
using LastHero.Network;
using LastHero.Network.Data.Shop;
using Newtonsoft.Json;
using UnityEngine.Serialization;
 
namespace Network.Data
{
    public class VisitorData
    {
        public readonly int index;
        public List<CurrencyAmount> wallet;
        public readonly string resourceId;
        public List<string> resourceList;
        public DateTime timeStart;
        public DateTime timeEnd;
        public DateTime timeCooldown;

        [Newtonsoft.Json.JsonConstructor]
        public VisitorData(int index, List<CurrencyAmount> wallet, string resourceId, List<string> resourceList, DateTime timeStart, DateTime timeEnd, DateTime timeCooldown)
        {
            this.index = index;
            this.wallet = wallet;
            this.resourceId = resourceId;
            this.resourceList = resourceList;
            this.timeStart = timeStart;
            this.timeEnd = timeEnd;
            this.timeCooldown = timeCooldown;
        }

        /// <summary>
        /// Active strictly after timeStart and until 5 s before timeEnd; with timeEnd at 100 s, the
        /// visitor stops being active from 95 s on.
        /// </summary>
        public bool IsActive
        {
            get
            {
                var now = NetworkManager.ServerTime;
                return now > timeStart && now < timeEnd.AddSeconds(-5);
            }
        }

        /// <summary>
        /// Clears resourceId; resourceList becomes just the old resourceId when asked and it is
        /// non-null, otherwise empty. The wallet list is shared with this visitor, not copied.
        /// </summary>
        public VisitorData CopyWithoutResource(bool addResourceToList)
        {
            return new VisitorData(index, wallet, null,
                addResourceToList && resourceId != null ? new List<string> {resourceId} : new List<string>(), timeStart, timeEnd, timeCooldown);
        }

        public VisitorData CopyWithoutWallet()
        {
            return new VisitorData(index, new List<CurrencyAmount>(), resourceId, resourceList, timeStart, timeEnd, timeCooldown);
        }
    }
}
