/*
 * Palace editor button bound to one grid cell. Setup stores the cell and click callback and plays
 * a pop-in from scale zero; SetType shows the icon for its Type, and a click hands the button and
 * its cell to the callback. Hide plays a shrink and calls the queued callbacks when it ends,
 * ignoring clicks meanwhile; Setup clears the hiding state and queued callbacks, so a hidden
 * button can be set up again.
 */
using System;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

/// <summary>
/// Palace editor button placed on a palace cell: buy or add a room there, pick a room, move a room there.
/// </summary>
public class RoomButton : MonoBehaviour, IPointerClickHandler
{
    public enum Type
    {
        Swap,
        Select,
        ForceAdd,
        Buy
    }

    [SerializeField] private GameObject _swapIcon;
    [SerializeField] private GameObject _selectIcon;
    [SerializeField] private GameObject _forceAddIcon;
    [SerializeField] private GameObject _buyIcon;
    [SerializeField] private TextMeshPro _priceText;

    private IVector2 _position;
    private UnityAction<RoomButton, IVector2> _onClick;
    private Action _onHidden;
    private bool _isHiding;

    public void Setup(IVector2 position, UnityAction<RoomButton, IVector2> onClick)
    {
        _position = position;
        _onClick = onClick;
        _onHidden = null;
        _isHiding = false;

        // Killing without completing drops a running hide tween before its OnComplete, so a reused
        // button neither keeps shrinking nor calls the old callbacks.
        transform.DOKill();
        transform.localScale = Vector3.zero;
        transform.DOScale(1f, 0.3f).SetEase(Ease.OutBack);
    }

    public RoomButton SetType(Type type)
    {
        _swapIcon.SetActive(type == Type.Swap);
        _selectIcon.SetActive(type == Type.Select);
        _forceAddIcon.SetActive(type == Type.ForceAdd);
        _buyIcon.SetActive(type == Type.Buy);
        // Price text shows only for Buy, so a SetPrice made before a later non-Buy SetType is
        // hidden again.
        _priceText.gameObject.SetActive(type == Type.Buy);
        return this;
    }

    public RoomButton SetPrice(CurrencyAmount price)
    {
        // Shows the price whatever the current type.
        _priceText.gameObject.SetActive(true);
        _priceText.SetPrice(price);
        return this;
    }

    /// <summary>
    /// Show at once, without the appear animation
    /// </summary>
    public void DisableAnimation()
    {
        transform.DOKill();
        transform.localScale = Vector3.one;
    }

    /// <summary>
    /// Shrink and call back; a button hidden twice calls back both
    /// </summary>
    public void Hide(Action onHidden)
    {
        // Callbacks are added to one delegate, so a second Hide joins the running shrink instead
        // of restarting it.
        _onHidden += onHidden;
        if (_isHiding)
        {
            return;
        }

        _isHiding = true;
        transform.DOKill();
        transform.DOScale(0f, 0.2f).SetEase(Ease.InBack).OnComplete(() =>
        {
            // Cleared before the call, so each callback runs once even if it sets up or hides this
            // button again.
            var callback = _onHidden;
            _onHidden = null;
            if (callback != null)
            {
                callback();
            }
        });
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // Clicks during the shrink or before Setup do nothing.
        if (_isHiding || _onClick == null)
        {
            return;
        }

        SharedAudio.Click();
        _onClick(this, _position);
    }
}
