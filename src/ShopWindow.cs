/*
 * Shop and storage browser for room decorations. Child tabs select a category: Pantry lists stored
 * decorations, any other lists database items sorted by level, rank and price, all through a
 * reused pool of item buttons. Picking an item closes the window and raises ItemChoosed with a
 * temporary item or the first stored copy. Buttons are filled only after the show animation
 * completes.
 */
using System;
using System.Collections.Generic;
using LastHero.Network.Data;
using UI.Windows;
using UnityEngine;
using UnityEngine.UI;

public class ShopWindow : BaseWindow
{
	public static ShopWindow Instance;

	public ScrollRect Scroll;

	public RectTransform ItemsContents;

	public Transform ItemsParent;

	public StorageItemButton ItemPrefab;

	public Text StorageCountText;

	[SerializeField]
	private AudioClip _tabSwitchSound;

	[SerializeField]
	private AudioClip _itemSelectSound;

	private bool isClosing;

	private bool interactable;

	private List<StorageItemButton> itemButtons = new List<StorageItemButton>();

	private Dictionary<StorageCategoryType, ShopCategoryTab> categoryButtons = new Dictionary<StorageCategoryType, ShopCategoryTab>();

	private StorageCategoryType currentCategory = StorageCategoryType.Furniture;

	private bool isStorageSelected => currentCategory == StorageCategoryType.Pantry;

	protected override void Awake()
	{
		base.Awake();
		Instance = this;
		SetupCategoriesButtons();
		SelectCategory(currentCategory);
	}

	private void SetupCategoriesButtons()
	{
		foreach (ShopCategoryTab btn in base.transform.GetComponentsInChildren<ShopCategoryTab>())
		{
			StorageCategoryType type = btn.Type;
			// Dictionary.Add throws on a second tab of the same type, and SelectCategory throws
			// for a type with no tab.
			categoryButtons.Add(type, btn);
			btn.GetComponent<Button>().onClick.AddListener(delegate
			{
				SharedAudio.View(_tabSwitchSound);
				SelectCategory(type);
			});
			btn.Deselect();
		}
	}

	public void Show()
	{
		interactable = true;
		isClosing = false;
		ShowWindow();
		// None is replaced by Furniture so OnAnimationShowComplete has a tab to select.
		if (currentCategory == StorageCategoryType.None)
		{
			currentCategory = StorageCategoryType.Furniture;
		}
		// Old buttons stay hidden until the show animation completes and the category is rebuilt.
		itemButtons.ForEach(delegate(StorageItemButton button)
		{
			button.gameObject.SetActive(value: false);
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
		Scroll.verticalNormalizedPosition = 1f;
		SharedAudio.View(_tabSwitchSound);
		SelectCategory(currentCategory);
	}

	private void SelectCategory(StorageCategoryType category)
	{
		if (currentCategory != StorageCategoryType.None)
		{
			categoryButtons[currentCategory].Deselect();
		}
		currentCategory = category;
		categoryButtons[currentCategory].Select();
		itemButtons.ForEach(delegate(StorageItemButton button)
		{
			button.gameObject.SetActive(value: false);
		});
		StorageCountText.text = DecorationsStorage.GetStorageCount().ToString();
		if (isStorageSelected)
		{
			HashSet<string> inStorage = DecorationsStorage.GetInStorage();
			SpawnButtons(inStorage, delegate(StorageItemButton button, string itemId)
			{
				button.SetupStorage(DecorationsStorage.Get(itemId), OnClickItem);
			});
		}
		else
		{
			List<BaseRoomItem> items = UniformItemDatabase.GetRoomItems(currentCategory);
			items.Sort(CompareByLevelRankPrice);
			SpawnButtons(items, delegate(StorageItemButton button, BaseRoomItem item)
			{
				button.SetupShop(item, OnClickItem);
			});
		}
		Scroll.verticalNormalizedPosition = 1f;
		LayoutRebuilder.ForceRebuildLayoutImmediate(ItemsContents);
	}

	// The shop's order of items: by level, then rank, then price (the workbench shop sorts the same way).
	public static int CompareByLevelRankPrice(BaseRoomItem l1, BaseRoomItem l2)
	{
		// E.g. two level-3 items of equal rank are ordered by price amount, 50 before 120; a
		// level-2 item precedes both whatever its price.
		int result = l1.Level.CompareTo(l2.Level);
		if (result == 0)
		{
			result = l1.Rank.CompareTo(l2.Rank);
		}
		if (result == 0)
		{
			result = l1.Price.amount.CompareTo(l2.Price.amount);
		}
		return result;
	}

	private void SpawnButtons<T>(ICollection<T> list, Action<StorageItemButton, T> act)
	{
		// Null or empty lists return early, leaving every button hidden.
		if (list == null || list.Count == 0)
		{
			return;
		}
		// The pool only grows: with 5 buttons and 8 items, 3 are created; with 10 buttons and 8
		// items none are, and the other 2 stay hidden.
		int missing = list.Count - itemButtons.Count;
		for (int i = 0; i < missing; i++)
		{
			CreateButton();
		}
		int index = 0;
		foreach (T item in list)
		{
			itemButtons[index].gameObject.SetActive(value: true);
			act(itemButtons[index], item);
			itemButtons[index].gameObject.ElasticUIShow(index);
			index++;
		}
	}

	public void OnClickItem(BaseRoomItem resource)
	{
		if (!isClosing && interactable)
		{
			// Cleared at once so repeated taps cannot choose twice; restored only when the item is
			// unaffordable.
			interactable = false;
			SharedAudio.Play(_itemSelectSound);
			// Colors and wallpapers always produce a temporary item with the fake id, even from
			// the storage tab.
			if (resource is ColorItem || resource is WallpaperItem)
			{
				Debug.LogWarning("Create temp item");
				DecorationItemData item = new DecorationItemData(AbstractRoomItemData.FAKE_ID, null, resource.ResourceId);
				Close();
				ExEvent.StorageEvents.ItemChoosed.Call(item);
			}
			else if (isStorageSelected && DecorationsStorage.GetStorageCount(resource.ResourceId) > 0)
			{
				DecorationItemData firstStorageItem = DecorationsStorage.GetFirstStorageItem(resource);
				Close();
				ExEvent.StorageEvents.ItemChoosed.Call(firstStorageItem);
			}
			else
			{
				DecorationItemData shopItem = new DecorationItemData(AbstractRoomItemData.FAKE_ID, null, resource.ResourceId);
				// A shop item needs enough currency for its price; otherwise the window stays open
				// for another pick.
				if (Wallet.Enough(resource.Price))
				{
					Close();
					ExEvent.StorageEvents.ItemChoosed.Call(shopItem);
				}
				else
				{
					interactable = true;
				}
			}
		}
	}

	private void CreateButton()
	{
		StorageItemButton button = UnityEngine.Object.Instantiate(ItemPrefab.gameObject, ItemsParent.position, Quaternion.identity, ItemsParent).GetComponent<StorageItemButton>();
		itemButtons.Add(button);
	}
}
