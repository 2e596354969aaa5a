/*
 * Fades and pops the sprite in each time its renderer enters a camera's view, and hides it again
 * when it leaves. _isAnimating and _isHidden work together: if the sprite leaves view during the
 * pop-in, Hide is deferred to the tween's OnComplete instead of cutting the animation short.
 */
using UniRx;
using DG.Tweening;
using Spine.Unity;
using UnityEngine;
using Renderer = UnityEngine.Renderer;

[RequireComponent(typeof(SpriteRenderer))]
public class AnimatedByVisiblity : MonoBehaviour
{
    SpriteRenderer _sr;
    private Vector3 _originalScale;
    private bool _isHidden;
    private bool _isAnimating;

    void Awake()
    {
        _sr = GetComponent<SpriteRenderer>();
        _originalScale = transform.localScale;

        // Starts hidden, so the first visibility callback plays the pop-in.
        Hide();
    }

    void OnBecameVisible()
    {
        _isHidden = false;

        if (_isAnimating)
        {
            return;
        }

        _isAnimating = true;

        _sr.DOFade(1, 0.1f);
        // Starting from zero scale makes the OutBack tween overshoot and settle at the scale
        // captured in Awake.
        transform.localScale = Vector3.zero;
        transform.DOScale(_originalScale, 0.3f).SetEase(Ease.OutBack).OnComplete(() =>
        {
            _isAnimating = false;

            if (_isHidden)
            {
                Hide();
            }
        });
    }

    void OnBecameInvisible()
    {
        _isHidden = true;

        if (!_isAnimating)
        {
            Hide();
        }
    }

    private void Hide()
    {
        // Only alpha is zeroed, and full scale is restored, so the next pop-in starts from a known
        // state.
        _sr.color = new Color(1, 1, 1, 0);
        transform.localScale = _originalScale;
    }
}
