/*
 * Starts every assigned particle system when a gem's static effect is set up.
 */
using DG.Tweening;
using MiriZa.Match3.Scriptable;
using UnityEngine;

namespace MiriZa.Match3
{
public class GemStaticEffect : IGemStaticEffect
{
    public ParticleSystem[] ParticlesToPlay;

    public override void Setup(GemItem effect)
    {
        for (var i = 0; i < ParticlesToPlay.Length; i++)
        {
            
            ParticlesToPlay[i].Play();
        }
    }
 }
}
