/*
 * Holds node settings and picks an ad network at random, weighted by adsWeights.
 */
using System.Collections.Generic;
using System.Linq;
using Managers;
using UnityEngine;

namespace Network.Data
{
    public class NodeConfig
    {
        public Dictionary<ADSNetworkType, int> adsWeights = new Dictionary<ADSNetworkType, int>
        {
            { ADSNetworkType.appodeal, 1 },
            { ADSNetworkType.unityads, 0 },
        };

        public bool developerNode;


        /// <summary>
        /// Draws a point in [0, sum] and subtracts weights in key order until the remainder drops
        /// below it; with weights 1 and 0 and point 0.4, the first key leaves 0, so appodeal is
        /// returned.
        /// </summary>
        public ADSNetworkType GetRandomizedAds()
        {
            var keys = adsWeights.Keys.ToList();
            var sum = adsWeights.Sum(p => p.Value);

            var point = Random.Range(0f, sum);

            foreach (var network in keys)
            {
                sum -= adsWeights[network];
                if (sum < point) 
                    return network;
            }

            return keys[0];
        }
    }
}
