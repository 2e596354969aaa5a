/*
 * Breaks an ice block into five sprite shards that fly apart. Setup gives each shard a fixed
 * starting velocity and a random spin, resets its transform and colour, and starts a fade. It then
 * starts the callback coroutine and plays the particles. Update pulls every velocity down by
 * gravity each frame and moves and spins the shards. FinishRoutine raises OnFinish after 0.2 s and
 * OnRealFinish 0.2 s after that, clearing each one after it runs.
 */
using DG.Tweening;
using System.Collections.Generic;
using MiriZa.Match3.Scriptable;
using UnityEngine;

namespace MiriZa.Match3
{
    public class IceEffect : INegativeDestroyEffect
    {
        static private Vector3 GRAVITY = new Vector3(0, 15, 0);

        public ParticleSystem[] ParticlesToPlay;
        public SpriteRenderer Upper;
        public SpriteRenderer Left;
        public SpriteRenderer Right;
        public SpriteRenderer DownLeft;
        public SpriteRenderer DownRight;

        private Dictionary<SpriteRenderer, Vector3> _toMove;

        private Dictionary<SpriteRenderer, float> _toRotate;

        public override void Setup(NegativeEffectItem data)
        {
            // The dictionaries are rebuilt on every Setup, so a reused instance starts again from
            // the initial velocities. Add throws if two shard fields hold the same renderer.
            _toMove = new Dictionary<SpriteRenderer, Vector3>();

            _toRotate = new Dictionary<SpriteRenderer, float>();


            // With gravity 15, the Upper shard's upward speed of 3 drops to zero after 0.2 s, and
            // it then falls.
            _toMove.Add(Upper, new Vector3(0.1f, 3.0f, 0.0f));
            _toMove.Add(Left, new Vector3(-2f, 2.5f, 0f));
            _toMove.Add(Right, new Vector3(2f, 2.6f, 0f));
            _toMove.Add(DownLeft, new Vector3(-1.5f, 1.4f, 0f));
            _toMove.Add(DownRight, new Vector3(1.5f, 1.8f, 0f));
            foreach (var key in _toMove.Keys)
            {
                // Killing tweens on the renderer stops a fade left over from the previous use
                // before a new one starts.
                key.DOKill();
                // This uses the int overload, so the spin is a whole number of degrees per second
                // from -200 to 199.
                _toRotate.Add(key, Random.Range(-200, 200));
                key.transform.localPosition = Vector3.zero;
                key.transform.localRotation = Quaternion.identity;
                key.transform.localScale = Vector3.one;
                key.color = Color.white;
               
                key.DOFade(0f, 0.8f).SetDelay(0.1f).SetEase(Ease.InBack);
            }
            StartCoroutine(FinishRoutine());
            
            for (var i = 0; i < ParticlesToPlay.Length; i++)
            {
                ParticlesToPlay[i].Play();
            }
            
        }

        private System.Collections.IEnumerator FinishRoutine()
        {
          

            yield return new WaitForSeconds(0.2f);

            if (OnFinish!=null)
                    OnFinish();

                OnFinish = null;

            yield return new WaitForSeconds(0.2f);

            if (OnRealFinish != null)
                    OnRealFinish();

                OnRealFinish = null;
        }

        private void Update()
        {
            // Before the first Setup there is nothing to move.
            if (_toMove == null)
                return;
            // GRAVITY points up, so it is subtracted to pull every shard down.
            _toMove[Upper] -= GRAVITY * Time.deltaTime;
            _toMove[Left] -= GRAVITY * Time.deltaTime;
            _toMove[Right] -= GRAVITY * Time.deltaTime;
            _toMove[DownLeft] -= GRAVITY * Time.deltaTime;
            _toMove[DownRight] -= GRAVITY * Time.deltaTime;
            foreach (var key in _toMove.Keys)
            {
                var move = _toMove[key];
                key.transform.localPosition += move * Time.deltaTime;
                // The spin is added to the current angles each frame, so the rotation builds up at
                // _toRotate degrees per second.
                key.transform.localRotation = Quaternion.Euler(key.transform.localEulerAngles + new Vector3(0, 0, _toRotate[key]) * Time.deltaTime);
            }
        }
    }
}
