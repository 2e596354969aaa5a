/*
 * Single resource cell in a visitor window strip: it shows the resource icon on a background
 * picked from four state sprites, reports clicks through OnClick, and runs its own scale-in,
 * scale-out and slide animations.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class VisitorWindowSlot : MonoBehaviour, IPointerClickHandler
{
    public Action<VisitorWindowSlot> OnClick;

    public Image Background;
    public Image ResourceIcon;
    public Sprite Impossible;
    public Sprite Incomplete;
    public Sprite Ok;
    public Sprite Gold;

    private RectTransform rect;

    public void Awake()
    {
        rect = GetComponent<RectTransform>();
    }

    public void SetOk()
    {
        Background.sprite = Ok;
    }

    public void SetGold()
    {
        Background.sprite = Gold;
    }

    public void SetIncomplete()
    {
        Background.sprite = Incomplete;
    }

    public void SetImpossible()
    {
        Background.sprite = Impossible;
    }


    public void Setup(ResourceItem resource)
    {
        ResourceIcon.sprite = resource.Icon;
    }

    public void AnimateToPosition(float delay, float x)
    {
        // Skips tweening when already within 0.01 of the target, so slots that keep their place
        // are not restarted during a re-layout.
        if (Mathf.Abs(x - rect.anchoredPosition.x) < 0.01f)
        {
            return;
        }

        // Any earlier position tween is killed so the new target wins.
        rect.DOKill();
        rect.DOAnchorPosX(x, 0.2f)
            .SetDelay(delay)
            .SetEase(Ease.OutBack);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // OnClick is assigned by the owning strip when the slot is spawned.
        OnClick(this);
    }

    public void HideAndDestroy()
    {
        transform.DOKill();
        transform.DOScale(0, 0.1f)
            .SetEase(Ease.InBack)
            .OnComplete(() => { Destroy(this.gameObject); });
    }

    public void Show()
    {
        transform.DOKill();
        // Scale is reset to zero first so every spawn grows from nothing, pooled objects included.
        transform.localScale = Vector3.zero;
        transform.DOScale(1, 0.2f).SetEase(Ease.OutBack);
    }
}
