/*
 * One requirement slot in the mission window, bound either to a hero class or to a resource. It
 * shows the owned count against the required amount, keeps that text current through an observer,
 * and on click passes its item to whichever callback matches its binding.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utility;

public class MissionWindowRequirement : MonoBehaviour, IPointerClickHandler
{
    public System.Action<HeroItem> OnClickHero;
    public System.Action<ResourceItem> OnClickResource;

    [SerializeField] Image _slotImage;
    [SerializeField] Image _icon;
    [SerializeField] TextMeshProUGUI _count;

    HeroItem _heroData;
    ResourceItem _resourceData;

    /// <summary>
    /// Observer of the last bound resource, kept so this slot's listener can be removed from it on
    /// the next binding.
    /// </summary>
    Utility.ValueDelegate<long> _lastObserver;

    public bool BindTo(HeroAmount heroAmount)
    {
        gameObject.SetActive(true);

        // Listeners are registered with this slot as owner, so removing them from the old
        // observers stops a previous binding from overwriting the text.
        if (_lastObserver != null)
        {
            _lastObserver.RemoveAllListeners(this);
        }
        if (_heroData != null)
        {
            Heroes.ObserveHeroClass(_heroData).RemoveAllListeners(this);
        }

        _resourceData = null;
        _heroData = heroAmount.hero;
        _slotImage.gameObject.SetActive(false);
        _icon.sprite = _heroData.IconSmall;

        Heroes.ObserveHeroClass(heroAmount.hero).RemoveAllListeners(this);
        Heroes.ObserveHeroClass(heroAmount.hero).AddListener(this, classCount =>
        {
            // e.g. 3 owned of 5 required shows "3/5" in red-orange; 5 or more turns the text
            // green.
            _count.text = $"{classCount}/{heroAmount.amount}";
            bool enough = classCount >= heroAmount.amount;
            _count.color = enough ? new Color(0.39f, 0.63f, 0.09f, 1) : new Color(0.85f, 0.44f, 0.29f, 1);
        }, true, false);

        // Returns whether the current count meets the requirement; MissionWindow combines these
        // results to enable its start button.
        return Heroes.GetHeroesCount(heroAmount.hero.ResourceId) >= heroAmount.amount;
    }
    public bool BindTo(ResourceAmount resAmount)
    {
        gameObject.SetActive(true);

        if (_heroData != null)
        {
            Heroes.ObserveHeroClass(_heroData).RemoveAllListeners(this);
        }

        _heroData = null;
        _resourceData = resAmount.resource;
        _slotImage.gameObject.SetActive(true);
        _icon.sprite = _resourceData.Icon;

        if(_lastObserver != null)
        {
            _lastObserver.RemoveAllListeners(this);
        }

        _lastObserver = Wallet.ObserveResource(resAmount.resource);
        _lastObserver.AddListener(this, (long itemCount) =>
        {

            _count.text = $"{itemCount}/{resAmount.amount}";
            bool enough = itemCount >= resAmount.amount;
            _count.color = enough ? new Color(0.39f, 0.63f, 0.09f, 1) : new Color(0.85f, 0.44f, 0.29f, 1);
        }, true, false);

        return Wallet.GetResourceCount(resAmount.resource.ResourceId) >= resAmount.amount;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // Each BindTo nulls the other kind of data, so at most one callback fires per click.
        if(!object.ReferenceEquals(OnClickHero, null) && _heroData!=null)
        {
            OnClickHero(_heroData);
        }

        if(!object.ReferenceEquals(OnClickResource, null) && _resourceData!=null)
        {
            OnClickResource(_resourceData);
        }
    }
}
