/*
 * Server configuration: availability flags and, per region, a cluster of service endpoints.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Network.Data
{
    public class AvailabilityData
    {
        public bool maintenance;
        public bool updateRequired;
    }

    public class ServiceUrlData
    {
        public string serviceName; // dont rename (used by serialization)
        public string proto;
        public string host;
        public int port;
        public string uri;

        /// <summary>
        /// uri is appended right after the port, with no separator added.
        /// </summary>
        public string FullPath()
        {
            return $"{proto}://{host}:{port}{uri}";
        }
    }

    public class ClusterData
    {
        public string region; // dont rename (used by serialization)

        public List<ServiceUrlData> services;
    }

    public class ConfigurationData
    {
        public AvailabilityData availability;
        public List<ClusterData> clusters;
    }
}
