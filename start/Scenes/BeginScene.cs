using UnityEngine;

namespace LastHero.Start
{
    // Scene "Begin" as the host builds it.
    public static class BeginScene
    {
        public static void Build()
        {
        }
    }
}
