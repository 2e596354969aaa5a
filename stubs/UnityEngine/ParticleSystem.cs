// Stand-in for UnityEngine.ParticleSystem: holds its main-module settings; nothing is emitted or drawn.
namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        private MinMaxGradient m_StartColor;
        private bool m_Loop;
        private bool m_PlayOnAwake;

        public MainModule main
        {
            get { return new MainModule(this); }
        }

        /// <summary>
        /// Play and Stop do nothing in this stub, unlike Unity, where they start and stop the
        /// system's emission.
        /// </summary>
        public void Play()
        {
        }

        public void Stop()
        {
        }

        // A handle on the system: its setters write through to the system.
        public struct MainModule
        {
            private readonly ParticleSystem m_ParticleSystem;

            internal MainModule(ParticleSystem particleSystem)
            {
                m_ParticleSystem = particleSystem;
            }

            public MinMaxGradient startColor
            {
                get { return m_ParticleSystem.m_StartColor; }
                set { m_ParticleSystem.m_StartColor = value; }
            }

            public bool loop
            {
                get { return m_ParticleSystem.m_Loop; }
                set { m_ParticleSystem.m_Loop = value; }
            }

            public bool playOnAwake
            {
                get { return m_ParticleSystem.m_PlayOnAwake; }
                set { m_ParticleSystem.m_PlayOnAwake = value; }
            }
        }

        public struct MinMaxGradient
        {
            private Color m_ColorMin;
            private Color m_ColorMax;

            public MinMaxGradient(Color min, Color max)
            {
                m_ColorMin = min;
                m_ColorMax = max;
            }

            public Color colorMin
            {
                get { return m_ColorMin; }
            }
        }
    }
}
