/*
 * Lists the workbenches for sale and passes a chosen one on as a new decoration item. Show hides
 * the old slots, and RefreshSlots fills them only once the show animation completes, sorted and
 * reused from a pool that only grows. A click passes only while the window is not closing, is
 * still interactable and the wallet covers the price. It then locks the window, closes it and
 * raises the storage item-chosen event.
 */
using System.Collections.Generic;
using LastHero.Network.Data;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shop of workbenches. A chosen workbench goes to the room editor like a shop decoration
/// (it is bought when the room editor accepts it).
/// </summary>
public class WorkbenchShopWindow : BaseWindow
{
    public static WorkbenchShopWindow Instance;

    public ScrollRect Scroll;

    /// <summary>
    /// Parent of the slots (tutorial marker "WorkbenchesShopSlotsRoot")
    /// </summary>
    public Transform SlotsRoot;

    public WorkbenchShopSlot SlotPrefab;

    [SerializeField]
    private AudioClip _itemSelectSound;

    private bool isClosing;

    private bool interactable;

    private List<WorkbenchShopSlot> slots = new List<WorkbenchShopSlot>();

    protected override void Awake()
    {
        base.Awake();
        Instance = this;
    }

    public void Show()
    {
        interactable = true;
        isClosing = false;
        ShowWindow();
        slots.ForEach(delegate(WorkbenchShopSlot slot)
        {
            slot.gameObject.SetActive(value: false);
        });
    }

    public void Close()
    {
        isClosing = true;
        CloseWindow();
    }

    protected override void OnAnimationShowComplete()
    {
        base.OnAnimationShowComplete();
        // Puts the list back at its top (1 is the top in normalized vertical position), so each
        // opening starts at the first slot.
        Scroll.verticalNormalizedPosition = 1f;
        RefreshSlots();
    }

    private void RefreshSlots()
    {
        List<WorkbenchItem> workbenches = new List<WorkbenchItem>(UniformItemDatabase.GetWorkbenches());
        workbenches.Sort(ShopWindow.CompareByLevelRankPrice);

        // Slots are reused between openings and only the shortfall is instantiated: for example, 3
        // slots and 5 workbenches make 2 more. Surplus slots are hidden below and never destroyed.
        for (int i = slots.Count; i < workbenches.Count; i++)
        {
            slots.Add(Instantiate(SlotPrefab, SlotsRoot));
        }

        for (int i = 0; i < slots.Count; i++)
        {
            if (i >= workbenches.Count)
            {
                slots[i].gameObject.SetActive(value: false);
                continue;
            }
            slots[i].gameObject.SetActive(value: true);
            slots[i].Setup(workbenches[i], OnClickWorkbench);
            slots[i].gameObject.ElasticUIShow(i);
        }
    }

    private void OnClickWorkbench(WorkbenchItem workbench)
    {
        if (isClosing || !interactable || !Wallet.Enough(workbench.Price))
        {
            return;
        }

        // Cleared first, so a second click while the window closes is ignored; Show sets it again.
        interactable = false;
        SharedAudio.Play(_itemSelectSound);
        DecorationItemData item = new DecorationItemData(AbstractRoomItemData.FAKE_ID, null, workbench.ResourceId);
        Close();
        ExEvent.StorageEvents.ItemChoosed.Call(item, true);
    }
}
