/*
 * Fetches the client configuration over HTTP, gates startup on the update, maintenance and cluster
 * checks, and then polls an availability endpoint every 30 seconds. Init stores the callback,
 * stops any running poller and sends the request. Only a config that passes those checks invokes
 * the callback and starts AvailabilityChecker. Failures are reported through ExEvent network
 * manager events rather than exceptions. GetClusters reads the stored config, so Init must have
 * succeeded first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BestHTTP;
using LastHero.Network.Data;
using Network.Data;
using UnityEngine;

namespace LastHero.Network
{
    public class NetworkConfigManager : MonoBehaviour
    {
        private Action _onConfigLoaded;
        public static string ConfigUrl = "https://config.game.example/config/user/1.0/";

        private ConfigurationData _config;

        /// <summary>
        /// Maps each cluster region to its services, keyed by service name with the full path as
        /// value; a duplicate region, or a duplicate service name within one region, makes
        /// ToDictionary throw.
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> GetClusters()
        {
            return _config.clusters.ToDictionary(c => c.region,
                c => c.services.ToDictionary(s => s.serviceName, s => s.FullPath()));
        }

        public void Init(Action onLoaded)
        {
            _onConfigLoaded = onLoaded;
            // Stops a poller left over from an earlier Init, so repeated calls don't run two
            // AvailabilityChecker loops.
            StopAllCoroutines();

            var uri = $"config?app_name=LastHero&app_version={ApplicationVersion.version}&build={ApplicationVersion.build}&os={ApplicationVersion.os}";
            var req = new HTTPRequest(new Uri(ConfigUrl + uri), (request, response) =>
            {
                // A null response means no reply was received at all.
                if (response == null)
                {
                    Debug.LogError("No connection, network config manager");
                    ExEvent.NetworkManagerEvents.ConnectionError.CallAsync(0, "No connection");
                    return;
                }

                if (response.StatusCode != 200)
                {
                    ExEvent.NetworkManagerEvents.MaintenanceError.Call();
                    return;
                }

                _config = Newtonsoft.Json.JsonConvert.DeserializeObject<ConfigurationData>(response.DataAsText);

                if (_config.availability.updateRequired)
                {
                    ExEvent.NetworkManagerEvents.UpdateRequiredError.Call();
                    return;
                }

                // An empty cluster list is treated like maintenance, since GetClusters would
                // return nothing.
                if (_config.availability.maintenance || _config.clusters.Count == 0)
                {
                    ExEvent.NetworkManagerEvents.MaintenanceError.Call();
                    return;
                }
                
                _onConfigLoaded();
                StartCoroutine(AvailabilityChecker());
            });

            req.Send();
        }

        /// <summary>
        /// Loops until the first failure: a missing response, a non-200 status, an unparsable body,
        /// or a maintenance or update flag raises its event and ends the loop, which only Init
        /// starts again.
        /// </summary>
        private IEnumerator AvailabilityChecker()
        {
            var uri = $"checkavailability?app_name=LastHero&app_version={ApplicationVersion.version}&build={ApplicationVersion.build}&os={ApplicationVersion.os}";
            while (true)
            {
                yield return new WaitForSeconds(30f);

                var availReq = new HTTPRequest(new Uri(ConfigUrl + uri)).Send();
                // Yielding on the request waits for it to finish before Response is read.
                yield return StartCoroutine(availReq);
                if (availReq.Response == null)
                {
                    ExEvent.NetworkManagerEvents.ConnectionError.CallAsync(0, "No connection");
                    yield break;
                }

                if (availReq.Response.StatusCode != 200)
                {
                    ExEvent.NetworkManagerEvents.MaintenanceError.Call();
                    yield break;
                }

                AvailabilityData avail = null;
                
                try
                {
                    avail = Newtonsoft.Json.JsonConvert.DeserializeObject<AvailabilityData>(availReq.Response.DataAsText);
                }
                catch
                {
                    Debug.LogError("Failed to parse AvailabilityData");
                }

                if (avail == null || avail.maintenance)
                {
                    ExEvent.NetworkManagerEvents.MaintenanceError.Call();
                    yield break;
                }

                if (avail.updateRequired)
                {
                    ExEvent.NetworkManagerEvents.UpdateRequiredError.Call();
                    yield break;
                }
            }
        }
    }
}
