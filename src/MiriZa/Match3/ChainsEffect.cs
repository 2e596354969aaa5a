/*
 * Plays a chain-breaking animation for a negative cell effect. Setup kills any running sequence,
 * puts the left, right and lock sprites back at the origin, at unit scale and white, then builds a
 * new DOTween sequence and starts the particles. The sequence shakes the object, then slides the
 * two chain halves apart while all three sprites fade and grow. After that it raises OnFinish,
 * waits, raises OnRealFinish and hands the object back to Match3Pooler. Each callback is cleared
 * once it has run, so it fires only once per Setup.
 */
using System.Linq;
using DG.Tweening;
using MiriZa.Match3.Scriptable;
using UnityEngine;

namespace MiriZa.Match3
{
    public class ChainsEffect : INegativeDestroyEffect
    {
        public ParticleSystem[] ParticlesToPlay;

        public SpriteRenderer Left;
        public SpriteRenderer Right;
        public SpriteRenderer Lock;

        private Sequence _sequence;


        public override void Setup(NegativeEffectItem data)
        {
            if (_sequence != null)
            {
                // Kill(false) stops the old sequence without completing it, so its callbacks don't
                // run and the object isn't returned to the pool a second time.
                _sequence.Kill(false);
            }

            Left.transform.localPosition = Vector3.zero;
            Right.transform.localPosition = Vector3.zero;
            Lock.transform.localPosition = Vector3.zero;
            Left.transform.localScale = Vector3.one;
            Right.transform.localScale = Vector3.one;
            Lock.transform.localScale = Vector3.one;
            Left.color = Color.white;
            Right.color = Color.white;
            Lock.color = Color.white;
            EffectSequence();

            for (var i = 0; i < ParticlesToPlay.Length; i++)
            {
                ParticlesToPlay[i].Play();
            }
        }


        private void EffectSequence()
        {
            _sequence = DOTween.Sequence();
            _sequence.Append(transform.DOShakePosition(0.4f, 0.2f, 15, 90, false, true));
            // The duration is read when only the shake has been appended, so shakeTime is 0.4 and
            // every insert below starts when the shake ends.
            var shakeTime = _sequence.Duration();
            _sequence.Insert(shakeTime, Left.transform.DOLocalMoveX(-0.8f, 0.2f).SetRelative().SetEase(Ease.InBack));
            _sequence.Insert(shakeTime, Right.transform.DOLocalMoveX(0.8f, 0.2f).SetRelative().SetEase(Ease.InBack));
            _sequence.Insert(shakeTime, Left.DOFade(0f, 0.3f).SetDelay(0.1f));
            _sequence.Insert(shakeTime, Right.DOFade(0f, 0.3f).SetDelay(0.1f));
            _sequence.Insert(shakeTime, Lock.DOFade(0f, 0.3f).SetDelay(0.1f));
            _sequence.Insert(shakeTime, Left.transform.DOScale(2f, 0.2f));
            _sequence.Insert(shakeTime, Right.transform.DOScale(2f, 0.2f));
            _sequence.Insert(shakeTime, Lock.transform.DOScale(2f, 0.2f));
            // OnFinish fires 0.1 s after the last inserted tween ends, and OnRealFinish another
            // 0.3 s later.
            _sequence.AppendInterval(0.1f);
            _sequence.AppendCallback(() =>
            {
                if (OnFinish != null) OnFinish();
                OnFinish = null;
            });
            _sequence.AppendInterval(0.3f);
            _sequence.AppendCallback(() =>
            {
                if (OnRealFinish != null) OnRealFinish();
                OnRealFinish = null;
                // Clearing the field means a later Setup doesn't try to kill a sequence that has
                // already finished.
                _sequence = null;
                Match3Pooler.Return(gameObject);
            });

        }
    }
}
