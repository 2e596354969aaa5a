/*
 * Tints each particle system before playing it. The start colour keeps its minimum, and its
 * maximum becomes a random blend of the gem's two colours, drawn separately for each system.
 */
using UnityEngine;

namespace MiriZa.Match3
{
    public class GemDestroyColorEffect : IGemExplosionEffect
    {
        public ParticleSystem[] ParticlesToPlay;

        public override void Setup(Scriptable.GemItem gemItem, Vector3 worldBoardCenter)
        {
            for (var i = 0; i < ParticlesToPlay.Length; i++)
            {
                var main = ParticlesToPlay[i].main;

                main.startColor = new ParticleSystem.MinMaxGradient(main.startColor.colorMin,
                    Color.Lerp(gemItem.Color1, gemItem.Color2, Random.Range(0.0f, 1.0f)));
                ParticlesToPlay[i].Play();
            }
        }
    }
}
