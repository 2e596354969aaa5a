/*
 * Tab header that swaps sprite, offset and text colour between active and inactive looks and
 * reports clicks with its tab type. A static field shared by all tabs remembers the active one, so
 * activating a tab deactivates the previous one.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class WarcampShopTab : MonoBehaviour, IPointerClickHandler
{
    public enum Type
    {
        Units,
        Buildings
    }
    
    public Type TabType;
    
    [SerializeField] private Image _tabImage;
    [SerializeField] private TextMeshProUGUI _name;
    
    [SerializeField] private Sprite _onSprite;
    [SerializeField] private Sprite _offSprite;

    [SerializeField] private bool _isActive;

    [SerializeField] private Color _activeTextColor;
    [SerializeField] private Color _inactiveTextColor;
    
    public event Action<Type> OnClick;
    
    /// <summary>
    /// Static, so at most one tab is tracked as active across all instances.
    /// </summary>
    private static WarcampShopTab _activeTab = null;
    
    public void Activate()
    {
        if (_activeTab != null)
        {
            // Re-activating the current tab deactivates it first and then switches it straight
            // back on.
            _activeTab.Deactivate();
        }
        _activeTab = this;
        
        if (_isActive)
        {
            return;
        }

        _isActive = true;
        RefreshSprite();
    }

    public void Deactivate()
    {
        if (_activeTab == this)
        {
            _activeTab = null;
        }
        
        if (!_isActive)
        {
            return;
        }

        _isActive = false;
        RefreshSprite();
    }
    
    private void OnValidate()
    {
        // Keeps the look in sync in the editor when fields change.
        RefreshSprite();
        RefreshTranslation();
    }

    private void OnEnable()
    {
        RefreshSprite();
        RefreshTranslation();
    }

    private void RefreshTranslation()
    {
        // The key is built from the lowercase enum name, e.g. warcampshop.tab.units.
        _name.text = TranslationManager.GetTranslation("warcampshop.tab." + TabType.ToString().ToLower());
    }
    
    private void RefreshSprite()
    {
        _tabImage.sprite = _isActive ? _onSprite : _offSprite;
        var rect = _tabImage.rectTransform.anchoredPosition;
        // Inactive tabs are shifted 6 units right of the active position.
        rect.x = _isActive ? 0 : 6;
        _tabImage.rectTransform.anchoredPosition = rect;
        _name.color = _isActive ? _activeTextColor : _inactiveTextColor; 
    }
    
    public void OnPointerClick(PointerEventData eventData)
    {
        // Does nothing without subscribers; the tab does not activate itself on click.
        if (OnClick != null)
            OnClick.Invoke(TabType);
    }
}
