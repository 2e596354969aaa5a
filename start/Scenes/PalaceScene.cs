using UnityEngine;

namespace LastHero.Start
{
    // Scene "Palace" as the host builds it.
    public static class PalaceScene
    {
        public static void Build()
        {
        }
    }
}
