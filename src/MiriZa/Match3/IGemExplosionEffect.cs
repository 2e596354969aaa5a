/*
 * Base for gem explosion effects. Subclasses implement Setup, and Shake moves the board when
 * ShakeBoardAmount.x or .y is above 0.1.
 */
using DG.Tweening;
using UnityEngine;

namespace MiriZa.Match3
{
    public abstract class IGemExplosionEffect : MonoBehaviour
    {
        public Vector3 ShakeBoardAmount;

        public abstract void Setup(Scriptable.GemItem effect, Vector3 worldBoardCenter);

       public void Shake(Transform boardTransform)
        {
            if (ShakeBoardAmount.x > 0.1f || ShakeBoardAmount.y > 0.1f)
            {
                // Completing the board's running tweens first keeps shakes from stacking their
                // offsets.
                boardTransform.DOComplete(true);
                boardTransform.DOShakePosition(0.4f, ShakeBoardAmount, 150,90,false,true).SetRelative();
            }
        }
    }
}
