/*
 * Animates a pooled cell-effect sprite that tumbles away under gravity. Setup resets the renderer
 * and transform, picks a random sideways speed and spin, and starts a fade-out. Update then pulls
 * the vertical speed down each frame and moves and spins the object. Setup has to run before each
 * reuse, because it undoes everything Update changes.
 */
using DG.Tweening;
using UnityEngine;

namespace MiriZa.Match3
{
    public class BusyCellFall : Scriptable.ICellEffectExplosion
    {
        static private Vector3 STARTING_SPEED = new Vector3(2.0f, 2.0f);
        static private int GRAVITY = 15;

        private SpriteRenderer sr;

        private Vector3 Speed = STARTING_SPEED;

        private int rotation;

        private void Awake()
        {
            sr = GetComponent<SpriteRenderer>();
        }

        public override void Setup(Scriptable.CellEffectItem eff)
        {
            sr.DOKill();
            sr.color = Color.white;
            transform.localRotation = Quaternion.identity;
            transform.localScale = Vector3.one;
            Speed = STARTING_SPEED;
            // Speed.x starts at 2, so the sideways speed is drawn from -2 to 2, while the upward 2
            // is kept; with gravity 15 the rise stops after about 0.13 s.
            Speed.x = Random.Range(-Speed.x, Speed.x);
            rotation = Random.Range(-800, 800);
            sr.sprite = eff.Sprite;
            sr.DOFade(0, 0.8f).SetDelay(0.1f).SetEase(Ease.InBack);
        }

        private void Update()
        {
            // Speed is per second, so gravity and movement are both scaled by the frame time.
            Speed.y -= GRAVITY * Time.deltaTime;
            transform.localPosition += Speed * Time.deltaTime;
            transform.localRotation = Quaternion.Euler(transform.localEulerAngles + new Vector3(0, 0, rotation) * Time.deltaTime);
        }
    }
}
