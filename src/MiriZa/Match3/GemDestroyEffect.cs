/*
 * Plays a gem's explosion by starting every listed particle system and activating every listed
 * object. It also paints each listed sprite with its own random mix of the gem's two colours.
 */
using UnityEngine;

namespace MiriZa.Match3
{
    public class GemDestroyEffect : IGemExplosionEffect
    {
        [SerializeField] private ParticleSystem[] ParticlesToPlay;
        [SerializeField] private GameObject[] ObjectToEnable;
        [SerializeField] private SpriteRenderer[] SpritesToColor;


        public override void Setup(Scriptable.GemItem gemItem, Vector3 worldBoardCenter)
        {
            for (var i = 0; i < ParticlesToPlay.Length; i++)
            {
                ParticlesToPlay[i].Play();
            }
            for (var i = 0; i < ObjectToEnable.Length; i++)
            {
                ObjectToEnable[i].SetActive(true);
            }
            for (var i = 0; i < SpritesToColor.Length; i++)
            {
                // Random.Range runs once for each sprite, so sprites in one explosion can get
                // different shades between Color1 and Color2.
                SpritesToColor[i].color = Color.Lerp(gemItem.Color1, gemItem.Color2, Random.Range(0.0f, 1.0f));
            }
        }
    }
}
