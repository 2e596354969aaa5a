/*
 * Shows one buyable workbench in a shop list. Setup fills the icon, the translated name and
 * description, a palace-level lock, and the icons of the resources its production uses, then sets
 * the buy button's state and label. A click hands the item to the callback given to Setup. The
 * button listener is added once in Awake, so the slot can be set up again with other items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LastHero.Network.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class WorkbenchShopSlot : MonoBehaviour {
    [SerializeField]
    BasicButtonBehaviour _buyButton;
    [SerializeField]
    Image _icon;
    [SerializeField]
    TextMeshProUGUI _name, _description;
    bool isBought => _placed;
    Action<WorkbenchItem> _onClick;
    WorkbenchItem _resource;
    /// <summary>
    /// Set in Setup when storage already holds a workbench for this resource id; isBought reads the
    /// same value.
    /// </summary>
    bool _placed;
    [SerializeField]
    GameObject _lockObject;
    [SerializeField]
    TextMeshProUGUI _lockText;
    [SerializeField]
    RectTransform _workbenchResourcesRoot;

    void Awake() {
        _buyButton.onClick.AddListener(OnButtonClick);
    }

    public void Setup(WorkbenchItem resource, Action<WorkbenchItem> onWorkbenchButtonClick) {
        _onClick = onWorkbenchButtonClick;
        _resource = resource;

        WorkbenchData wb = WorkbenchesStorage.GetByResourceId(resource.ResourceId);
        // A null lookup means no workbench of this resource is placed yet.
        _placed = wb != null;

        _icon.sprite = resource.Icon;
        _name.text = TranslationManager.GetTranslation(resource.TranslationKey);
        _description.text = TranslationManager.GetTranslation(resource.TranslationKeyDesc);

        // Example: palace level 2 and resource.Level 3 lock the slot and show "3 " followed by the
        // translated postfix.
        bool isLocked = Palace.GetPalace().level < resource.Level;
        _lockObject.SetActive(isLocked);
        if (isLocked) {
            _lockText.text = resource.Level + " " + TranslationManager.GetTranslation("workbenchshopwindow.lockpostfix");
        }

        SetupResources();

        bool walletEnough = Wallet.Enough(resource.Price);
        // The buy button is enabled only when the slot is unlocked, the workbench is not placed
        // and the wallet covers the price.
        _buyButton.interactable = !isLocked && !_placed && !isBought && walletEnough;
        if (isBought) {
            _buyButton.SetText(TranslationManager.GetTranslation("workbenchshopwindow.button.bought"));
        } else {
            _buyButton.SetPrice(resource.Price);
        }
    }

    /// <summary>
    /// Collects the resource ids used by all production recipes, with duplicates dropped by the
    /// set, and fills the child Images under the root in order. Example: 2 distinct ids and 4
    /// children show icons on children 0 and 1 and hide children 2 and 3.
    /// </summary>
    void SetupResources() {
        int childCount = _workbenchResourcesRoot.childCount;

        HashSet<string> resourcesIcons = new HashSet<string>();
        var prods = _resource.Production.SelectMany(prod => prod.ResourceRecipe.resources);
        foreach (var resourceAmount in prods) {
            resourcesIcons.Add(resourceAmount.resource.ResourceId);
        }
        List<string> resIconsKeys = resourcesIcons.ToList();

        for (int i = 0; i < childCount; i++) {
            Image image = _workbenchResourcesRoot.GetChild(i).GetComponent<Image>();
            if (i > resourcesIcons.Count - 1) {
                image.gameObject.SetActive(false);
                continue;
            }

            image.gameObject.SetActive(true);

            string resKey = resIconsKeys[i];
            ResourceItem curResource = UniformItemDatabase.GetResource(resKey);
            image.sprite = curResource.Icon;
        }
    }

    void OnButtonClick() {
        // The callback is null until Setup has run.
        if (!ReferenceEquals(_onClick, null))
            _onClick(_resource);
    }
}
