using UnityEngine;

namespace LastHero.Start
{
    // Scene "Warcamp" as the host builds it.
    public static class WarcampScene
    {
        public static void Build()
        {
        }
    }
}
