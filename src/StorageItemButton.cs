/*
 * Fills one clickable item card, either for a shop listing or for a stored decoration, through one
 * shared setup path. SetupShop and SetupStorage only record the mode in isStorage and resolve the
 * item. InternalSetup then sets the icon, translated description and rank bar, and rewires the
 * child button to pass the item to the caller's callback. Storage cards get a clickable button
 * with a setup label; shop cards show a price and are gated by palace level and wallet.
 */
using LastHero.Network.Data;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class StorageItemButton : MonoBehaviour
{
    [SerializeField] private Image _icon;
    [SerializeField] private Image _storageSticker;
    [SerializeField] private Image _levelLockImage;
    [SerializeField] private TextMeshProUGUI _levelLockText;
    [SerializeField] private TextMeshProUGUI _description;
    [SerializeField] private Image _rankImage;
    private BaseRoomItem _resource;
    private UnityAction<BaseRoomItem> _clickAction = a => { };
    private bool isStorage;

    public void SetupShop(BaseRoomItem resource, UnityAction<BaseRoomItem> clickAction)
    {
        isStorage = false;
        InternalSetup(resource, clickAction);
    }

    public void SetupStorage(DecorationItemData data, UnityAction<BaseRoomItem> clickAction)
    {
        isStorage = true;
        // Storage data holds only an id, so the full item is looked up before the shared setup.
        var decoration = UniformItemDatabase.GetRoomItem(data.resourceId);
        InternalSetup(decoration, clickAction);
    }

    private void InternalSetup(BaseRoomItem resource, UnityAction<BaseRoomItem> clickAction)
    {
        _icon.sprite = resource.Icon;
        _clickAction = clickAction;
        _resource = resource;
        _description.text = TranslationManager.GetTranslation(resource.TranslationKey);
        if (_rankImage != null)
            _rankImage.fillAmount = resource.Rank / 5f;

        var button = GetComponentInChildren<BasicButtonBehaviour>();
        // Listeners are cleared first so a reused card does not fire callbacks for items it showed
        // earlier.
        button.onClick.RemoveAllListeners();
        button.onClick.AddListener(() => { _clickAction(_resource); });
        _storageSticker.gameObject.SetActive(DecorationsStorage.GetStorageCount(_resource.ResourceId) > 0);
        if (isStorage)
        {
            button.interactable = true;
            _levelLockImage.gameObject.SetActive(false);
            button.SetText(TranslationManager.GetTranslation("shop.button.setup"));
        }
        else
        {
            // Locked when the palace level is below the item level, e.g. palace 4 and item 6 shows
            // the lock with "6 " plus the translated lock text.
            var locked = Palace.GetPalace().level < resource.Level;
            _levelLockImage.gameObject.SetActive(locked);
            if (locked)
                _levelLockText.text = resource.Level + " " + TranslationManager.GetTranslation("shop.levellock");
            button.interactable = Wallet.Enough(_resource.Price) && !locked;
            button.SetPrice(_resource.Price);
        }
    }
}
