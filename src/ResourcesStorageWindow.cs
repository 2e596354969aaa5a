/*
 * Lists every resource the player holds in a scrolling storage window and offers a paid storage
 * expansion. Slots come from a pool: Show returns the previous ones, and the list is rebuilt from
 * the wallet only after the show animation ends, with the scroll reset to the top. The expand
 * button shows the next storage price and is enabled when the wallet can pay and no purchase is
 * pending. Palace and wallet updates refresh it.
 */
using System.Collections.Generic;
using LastHero;
using LastHero.Network;
using LastHero.Network.Data;
using UnityEngine;
using UnityEngine.UI;


public class ResourcesStorageWindow : BaseWindow
{
    public static ResourcesStorageWindow Instance;
    public Transform SlotsRoot;
    public ScrollRect Scroll;
    [SerializeField] BasicButtonBehaviour _expandStorageButton;

    bool _buyingStorage;

    List<ResourceStorageSlot> slots = new List<ResourceStorageSlot>();

    protected override void Awake()
    {
        base.Awake();
        Instance = this;

        // Slots placed in the hierarchy at design time are destroyed, so only pooled slots appear
        // at runtime.
        foreach (var t in SlotsRoot.GetComponentsInChildren<ResourceStorageSlot>())
        {
            Destroy(t.gameObject);
        }
    }

    void Start()
    {
        Palace.Data.AddListener(this, palace => RefreshResizeButton(), false);
        Wallet.OnWalletUpdated.AddListener(this, RefreshResizeButton, false);

        _expandStorageButton.onClick.AddListener(BuyStorage);
    }

    public void Close()
    {
        CloseWindow();
    }

    public void Show()
    {
        ShowWindow();

        foreach (var t in slots)
        {
            Pooler.Return(PoolType.ResourceStorageSlot, t.gameObject);
        }

        slots.Clear();


        RefreshResizeButton();
    }

    protected override void OnAnimationShowComplete()
    {
        base.OnAnimationShowComplete();

        Scroll.verticalNormalizedPosition = 1;
        RefreshSlots();
    }

    void RefreshResizeButton()
    {
        StoragePriceTableItem storagePriceTableItem = UniformItemDatabase.Instance.StoragePrices;

        CurrencyAmount nextStoragePrice = storagePriceTableItem.GetPriceForNextStorage();

        _expandStorageButton.SetPrice(nextStoragePrice);
        // The button stays disabled while a purchase request is pending, even if the wallet could
        // pay.
        _expandStorageButton.interactable = !_buyingStorage && Wallet.Enough(nextStoragePrice);
    }

    void BuyStorage()
    {
        _buyingStorage = true;
        _expandStorageButton.interactable = false;

        StoragePriceTableItem storagePriceTableItem = UniformItemDatabase.Instance.StoragePrices;

        CurrencyAmount nextStoragePrice = storagePriceTableItem.GetPriceForNextStorage();

        // Only the last callback is supplied; it clears the pending flag and recomputes the button
        // against the new price.
        NetworkManager.Api.BuyStorage(null, null, () =>
        {
            _buyingStorage = false;
            RefreshResizeButton();
        });
    }

    void RefreshSlots()
    {
        foreach (var t in slots)
        {
            Pooler.Return(PoolType.ResourceStorageSlot, t.gameObject);
        }

        slots.Clear();

        List<ItemData> resources = Wallet.GetResources();

        int row = 0;

        foreach (var t in resources)
        {
            // Resources with a zero amount get no slot, so they leave no empty rows.
            if (t.amount == 0) continue;

            ResourceItem ri = UniformItemDatabase.GetResource(t.resourceId);

            GameObject go = Pooler.Spawn(PoolType.ResourceStorageSlot, SlotsRoot);

            var slot = go.GetComponent<ResourceStorageSlot>();
            slot.Setup(ri, t);
            slots.Add(slot);

            // The row index counts only the slots that are shown, so the values passed to
            // ElasticUIShow start at 0 with no gaps.
            slot.gameObject.ElasticUIShow(row);
            row++;
        }
    }
}
