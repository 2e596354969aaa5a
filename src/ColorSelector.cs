/*
 * Passes a pointer click on this swatch, together with the swatch and its ColorItem, to the
 * callback given by Setup. Setup must run before any click can arrive.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class ColorSelector : MonoBehaviour, IPointerClickHandler
{
    public ColorItem Item;
    UnityAction<ColorSelector, ColorItem> action;

    public void Setup(UnityAction<ColorSelector, ColorItem> action) {
        this.action = action;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        action.Invoke(this, Item);
    }
}
