using UnityEngine;

namespace LastHero.Start
{
    // Scene "Map" as the host builds it.
    public static class MapScene
    {
        public static void Build()
        {
        }
    }
}
