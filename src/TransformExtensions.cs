using DG.Tweening;
using UnityEngine;

public static class TransformExtensions
{
    /// <summary>
    /// Swells the object a little and settles it back, to mark a success on it
    /// </summary>
    public static void BumpTween(this Transform transform)
    {
        DOTween.Sequence()
            .Append(transform.DOScale(1.1f, 0.15f).SetEase(Ease.OutSine))
            .Append(transform.DOScale(1f, 0.3f).SetEase(Ease.OutBack));
    }
}
