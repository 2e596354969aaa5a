/*
 * Explosion effect that moves parts of the gem and plays particles. Each configured transform
 * snaps to its start local position and tweens to its end position, using its own duration and
 * ease. Awake turns off looping and play-on-awake, so the particles run once, when Setup plays
 * them.
 */
using System;
using DG.Tweening;
using UnityEngine;

namespace MiriZa.Match3
{
    public class GemDestroyMoveEffect : IGemExplosionEffect
    {
        [SerializeField] private ParticleSystem[] Particles;
        [SerializeField] private MoveInfo[] ObjectToMove;


        void Awake()
        {
            for (int i = 0; i < Particles.Length; i++)
            {
                var main = Particles[i].main;
                main.loop = false;
                main.playOnAwake = false;
            }
        }

        public override void Setup(Scriptable.GemItem gemItem, Vector3 worldBoardCenter)
        {
            for (var i = 0; i < ObjectToMove.Length; i++)
            {
                var moveInfo = ObjectToMove[i];
                // Snapping back before tweening makes a reused instance restart from the start
                // position rather than from where it stopped last time.
                moveInfo.Object.localPosition = moveInfo.StartLocalPosition;
                moveInfo.Object.DOLocalMove(moveInfo.EndLocalPosition, moveInfo.Time).SetEase(moveInfo.Ease);
            }
            for (var i = 0; i < Particles.Length; i++)
            {
                Particles[i].Play();
            }

        }

        /// <summary>
        /// Serializable, so entries can be edited per prefab in the inspector; Ease defaults to
        /// Linear.
        /// </summary>
        [Serializable]
        public class MoveInfo
        {
            public Transform Object;

            public Vector3 StartLocalPosition;
            public Vector3 EndLocalPosition;
            public float Time;
            public Ease Ease = Ease.Linear;
        }
    }
}
