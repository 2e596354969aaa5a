/*
 * Registers a factory under each Match3 prefab name; each factory builds the object in code and
 * sets its fields. The gem, cell, magic-explosion, ice and chains components are passed through
 * Fill. The particle, object and sprite lists of the effects are set to empty arrays. Goal builds
 * the goal counter's UI, and GemEffect is shared by the two gem-destroy effects.
 */
using MiriZa.Match3;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LastHero.Start
{
    // The prefabs of the Match3 scene and of its content, registered by name before the content loads.
    public static class Match3Prefabs
    {
        public static void Register()
        {
            // Fill's return value is chained, so it must return the component for .gameObject to
            // be reached.
            Prefabs.Register("Match3.Gem", () => Kit.Prefab("Match3.Gem", typeof(Gem)).GetComponent<Gem>().Fill().gameObject);
            Prefabs.Register("Match3.Cell", () => Kit.Prefab("Match3.Cell", typeof(Cell)).GetComponent<Cell>().Fill().gameObject);
            // The hint needs no fields set, only a sprite renderer and an EffectTimer.
            Prefabs.Register("Match3.Hint", () => Kit.Prefab("Match3.Hint", typeof(SpriteRenderer), typeof(EffectTimer)));
            Prefabs.Register("Match3.GemExplosion", () => GemEffect("Match3.GemExplosion"));
            Prefabs.Register("Match3.GemStack", () => GemEffect("Match3.GemStack"));
            Prefabs.Register("Match3.MagicExplosion", () => Kit.Prefab("Match3.MagicExplosion", typeof(GemDestroyAdjustToCenterEffect), typeof(EffectTimer))
                .GetComponent<GemDestroyAdjustToCenterEffect>().Fill().gameObject);
            Prefabs.Register("Match3.BusyCellFall", () => Kit.Prefab("Match3.BusyCellFall", typeof(SpriteRenderer), typeof(BusyCellFall), typeof(EffectTimer)));
            // An empty ParticlesToPlay array leaves the ice effect no particle systems to play.
            Prefabs.Register("Match3.IceBreak", () => Kit.Prefab("Match3.IceBreak", typeof(IceEffect), typeof(EffectTimer))
                .GetComponent<IceEffect>().Fill().Set("ParticlesToPlay", new ParticleSystem[0]).gameObject);
            Prefabs.Register("Match3.Goal", Goal);
            // Returns itself to the pool when its animation ends.
            Prefabs.Register("Match3.ChainsBreak", () => Kit.Prefab("Match3.ChainsBreak", typeof(ChainsEffect))
                .GetComponent<ChainsEffect>().Fill().Set("ParticlesToPlay", new ParticleSystem[0]).gameObject);
        }

        // A level goal's counter (GoalCounter "n/m"), and its done mark once reached.
        static GameObject Goal()
        {
            var go = Kit.Prefab("Match3.Goal", typeof(RectTransform), typeof(Match3Goal));
            var done = Kit.Add<TextMeshProUGUI>(go.transform, "GoalDone");
            // The done mark is a check-mark character.
            done.text = "\u2713";
            var counter = Kit.Add<TextMeshProUGUI>(go.transform, "GoalCounter");
            // The counter is stored twice: its text as _counterText and its GameObject as
            // _CounterObject, next to the done mark's GameObject.
            go.GetComponent<Match3Goal>()
                .Set("_icon", Kit.Add<Image>(go.transform, "GoalIcon"))
                .Set("_counterText", counter)
                .Set("_CounterObject", counter.gameObject)
                .Set("_DoneObject", done.gameObject);
            return go;
        }

        /// <summary>
        /// Used by both GemExplosion and GemStack; all three lists are empty arrays, so these
        /// effects have nothing to play, enable or tint.
        /// </summary>
        static GameObject GemEffect(string name)
        {
            return Kit.Prefab(name, typeof(GemDestroyEffect), typeof(EffectTimer)).GetComponent<GemDestroyEffect>()
                .Set("ParticlesToPlay", new ParticleSystem[0])
                .Set("ObjectToEnable", new GameObject[0])
                .Set("SpritesToColor", new SpriteRenderer[0]).gameObject;
        }
    }
}
