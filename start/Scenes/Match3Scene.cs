using UnityEngine;

namespace LastHero.Start
{
    // Scene "Match3" as the host builds it.
    public static class Match3Scene
    {
        public static void Build()
        {
        }
    }
}
