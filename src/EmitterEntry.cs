using System;
using UnityEngine;

namespace Room
{
    /// <summary>
    /// Particle emitter of a workbench, played when a working animation starts
    /// or when its spine animation fires an event
    /// </summary>
    [Serializable]
    public class EmitterEntry
    {
        public ParticleSystem Emitter;
        public EmitterEntryType Type;
        public string AnimationName;
        public string EventName;
    }
}
