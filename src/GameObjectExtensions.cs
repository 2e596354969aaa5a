using System;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Show/hide tweens of an object's scale. The object stays active: callers activate it
/// (at scale 0) before a show and deactivate it in the hide's callback when they need to.
/// </summary>
public static class GameObjectExtensions
{
    private const float EaseDuration = 0.3f;
    private const float ElasticDuration = 0.3f;
    private const float ElasticDelayStep = 0.05f;

    public static void EaseInHide(this GameObject go, float duration = EaseDuration, Action onComplete = null)
    {
        go.transform.DOKill();
        go.transform.DOScale(0f, duration).SetEase(Ease.InBack).OnComplete(() => Finish(onComplete));
    }

    public static void EaseInHide(this GameObject go, Action onComplete)
    {
        go.EaseInHide(EaseDuration, onComplete);
    }

    public static void EaseOutShow(this GameObject go, float duration = EaseDuration, Action onComplete = null)
    {
        go.transform.DOKill();
        go.transform.DOScale(1f, duration).SetEase(Ease.OutBack).OnComplete(() => Finish(onComplete));
    }

    public static void EaseOutShow(this GameObject go, Action onComplete)
    {
        go.EaseOutShow(EaseDuration, onComplete);
    }

    /// <summary>
    /// Activates the object and pops it up from scale 0; the index-th of a list pops up a little later
    /// </summary>
    public static void ElasticUIShow(this GameObject go, int index)
    {
        PopUp(go, index * ElasticDelayStep, null);
    }

    public static void ElasticUIShow(this GameObject go, Action onComplete)
    {
        PopUp(go, 0f, onComplete);
    }

    private static void PopUp(GameObject go, float delay, Action onComplete)
    {
        go.SetActive(true);
        go.transform.DOKill();
        go.transform.localScale = Vector3.zero;
        go.transform.DOScale(1f, ElasticDuration).SetDelay(delay).SetEase(Ease.OutBack).OnComplete(() => Finish(onComplete));
    }

    private static void Finish(Action onComplete)
    {
        if (onComplete != null)
        {
            onComplete();
        }
    }
}
