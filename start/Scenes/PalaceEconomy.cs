using UnityEngine;

namespace LastHero.Start
{
    // The palace's windows that earn and spend: quests, market, purchases, settings.
    public static class PalaceEconomy
    {
        public static void Build(Transform ui)
        {
        }
    }
}
