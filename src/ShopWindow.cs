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
		ShopCategoryTab[] componentsInChildren = base.transform.GetComponentsInChildren<ShopCategoryTab>();
		foreach (ShopCategoryTab btn in componentsInChildren)
		{
			StorageCategoryType type = btn.Type;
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
		if (currentCategory == StorageCategoryType.None)
		{
			currentCategory = StorageCategoryType.Furniture;
		}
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
			items.Sort(delegate(BaseRoomItem l1, BaseRoomItem l2)
			{
				int num = l1.Level.CompareTo(l2.Level);
				if (num == 0)
				{
					num = l1.Rank.CompareTo(l2.Rank);
				}
				if (num == 0)
				{
					num = l1.Price.amount.CompareTo(l2.Price.amount);
				}
				return num;
			});
			SpawnButtons(items, delegate(StorageItemButton button, BaseRoomItem item)
			{
				button.SetupShop(item, OnClickItem);
			});
		}
		Scroll.verticalNormalizedPosition = 1f;
		LayoutRebuilder.ForceRebuildLayoutImmediate(ItemsContents);
	}

	private void SpawnButtons<T>(ICollection<T> list, Action<StorageItemButton, T> act)
	{
		if (list == null || list.Count == 0)
		{
			return;
		}
		int num = list.Count - itemButtons.Count;
		for (int i = 0; i < num; i++)
		{
			CreateButton();
		}
		int num2 = 0;
		foreach (T item in list)
		{
			itemButtons[num2].gameObject.SetActive(value: true);
			act(itemButtons[num2], item);
			itemButtons[num2].gameObject.ElasticUIShow(num2);
			num2++;
		}
	}

	public void OnClickItem(BaseRoomItem _resource)
	{
		if (!isClosing && interactable)
		{
			interactable = false;
			SharedAudio.Play(_itemSelectSound);
			if (_resource is ColorItem || _resource is WallpaperItem)
			{
				Debug.LogWarning("Create temp item");
				DecorationItemData item = new DecorationItemData(AbstractRoomItemData.FAKE_ID, null, _resource.ResourceId);
				Close();
				ExEvent.StorageEvents.ItemChoosed.Call(item);
			}
			else if (isStorageSelected && DecorationsStorage.GetStorageCount(_resource.ResourceId) > 0)
			{
				DecorationItemData firstStorageItem = DecorationsStorage.GetFirstStorageItem(_resource);
				Close();
				ExEvent.StorageEvents.ItemChoosed.Call(firstStorageItem);
			}
			else
			{
				DecorationItemData item2 = new DecorationItemData(AbstractRoomItemData.FAKE_ID, null, _resource.ResourceId);
				if (Wallet.Enough(_resource.Price))
				{
					Close();
					ExEvent.StorageEvents.ItemChoosed.Call(item2);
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
		StorageItemButton component = UnityEngine.Object.Instantiate(ItemPrefab.gameObject, ItemsParent.position, Quaternion.identity, ItemsParent).GetComponent<StorageItemButton>();
		itemButtons.Add(component);
	}
}
