/*
 * Wraps a single DateTime so it can be serialized as an object.
 */
using System;

namespace LastHero.Network.Data
{
    [Serializable]
    public class TimeData
    {
        public DateTime time;
    }
}
