/*
 * Builds and runs one palace room on the scene. Setup reads the room record and its resource,
 * skins non-unique rooms with frame and wallpaper sprites, and computes the room's footprint
 * rectangles and horizontal walking bounds. It then spawns the decorations and workbenches and
 * draws the collectable icons. Bought decorations and workbenches are indexed by id and by layer,
 * so lookups, hit tests and removal all go through the same dictionaries. Doors are tracked in
 * their own map, whether they come from the prefab or are placed as decorations. Setup must run
 * before the other methods, because they rely on _settings, items, rects and the icon widget that
 * it creates.
 */
using System.Collections.Generic;
using System.Linq;
using Characters;
using LastHero.Network;
using LastHero.Network.Data;
using UniRx;
using UnityEngine;
using ExEvent;
using static ExEvent.PalaceEvents;
using UnityEngine.EventSystems;
using Random = UnityEngine.Random;

public class RoomBehaviour : EventBehaviour
{
	public SpriteRenderer LeftFrame;
	public SpriteRenderer RightFrame;
	public SpriteRenderer Wallpaper;

	/// <summary>
	/// Looked up in Palace by id on every access rather than cached.
	/// </summary>
	public RoomData Data => Palace.GetRoom(id);
	public string Id => id;
	public IVector2 Cell => Data.position;
	/// <summary>
	/// Becomes true once a bought workbench has been registered through AddWorkbenchInfo.
	/// </summary>
	public bool IsWorkerRoom => workbenches.Count > 0;

	public bool IsUnique { get; private set; }
	public string ResourceId { get; private set; }

	/// <summary>
	/// Bags that are destroyed or inactive are not removed when that happens;
	/// RefreshCollectablesIcons prunes them.
	/// </summary>
	private readonly List<CurrencyResourceBag> _collectables = new List<CurrencyResourceBag>();
	private RoomCollectablesInfo _collectablesInfo;
	/// <summary>
	/// While set, RefreshCollectablesIcons without unlock and CollectCollectables both return
	/// early.
	/// </summary>
	private bool _lockIconsUntilUnlock;

	private string id;
	private PalaceSettingsItem _settings;
	/// <summary>
	/// World-space footprint: one rect for the main cell plus one per additional busy cell, tested
	/// by IsPointInRoom.
	/// </summary>
	private readonly List<Rect> rects = new List<Rect>();

	private float _leftRoomBound;
	private float _rightRoomBound;

	private Dictionary<string, DoorBehaviour> doors = new Dictionary<string, DoorBehaviour>();
	private Dictionary<string, WorkbenchBehaviour> workbenches = new Dictionary<string, WorkbenchBehaviour>();
	/// <summary>
	/// Created in Setup, so it is null until Setup runs.
	/// </summary>
	private Dictionary<string, RoomDecoration> items;
	private Dictionary<ItemLayer, List<RoomDecoration>> itemsByLayer = new Dictionary<ItemLayer, List<RoomDecoration>>();

	public void Setup(RoomData data)
	{
		id = data.id;
		items = new Dictionary<string, RoomDecoration>();
		_settings = UniformItemDatabase.GetPalace();
		var roomData = UniformItemDatabase.GetRoomById(data.resourceId);
		IsUnique = roomData.RoomType != RoomType.Simple;
		ResourceId = roomData.ResourceId;

		if (data.IsUnique)
		{
			// Prefab doors have no storage id, so they are keyed by fresh GUIDs, and
			// RemoveItemInfoAndDestroy never removes them.
			var doorsOnScene = GetComponentsInChildren<DoorBehaviour>();
			foreach (var door in doorsOnScene)
				doors.Add(System.Guid.NewGuid().ToString(), door);
		}
		else
		{
			if (LeftFrame != null)
				LeftFrame.sprite = UniformItemDatabase.GetFrameSprite(data.leftFrame);
			if (RightFrame != null)
				RightFrame.sprite = UniformItemDatabase.GetFrameSprite(data.rightFrame);
			if (Wallpaper != null)
			{
				Wallpaper.sprite = UniformItemDatabase.GetWallpaperSprite(data.wallpaper);
				Wallpaper.color = UniformItemDatabase.GetWallpaperColor(data.color);
			}
		}

		// _settings must already be set, because UpdateRect and the create calls read cell size,
		// grid start and room sizes from it.
		UpdateRect(roomData);
		PlaceItems(data.decorations);
		PlaceWorkbenches(data.workbenches);
		RefreshCollectablesIcons();
	}

	public void UpdatePosition(Vector3 world)
	{
		transform.position = world;
		var roomData = UniformItemDatabase.GetRoomById(Data.resourceId);
		UpdateRect(roomData);
	}

	/// <summary>
	/// Example: outer size (10,6), room width 8, x = 0 and one extra busy cell (1,0) give rects
	/// from x -5 to 5 and from 5 to 15. The bounds are min(-3.99, 6.01) = -3.99 and max(3.99,
	/// 13.99) = 13.99. The 0.01 keeps clamped points just inside the walls.
	/// </summary>
	private void UpdateRect(UniqueRoomItem resource)
	{
		rects.Clear();
		var outerWidth = _settings.RoomSizeOuter.x;
		var outerHeight = _settings.RoomSizeOuter.y;
		var width = _settings.RoomSize.x;

		rects.Add(new Rect(transform.position.x - outerWidth / 2, transform.position.y - outerHeight / 2, outerWidth, outerHeight));
		
		_leftRoomBound = transform.position.x - width / 2 + .01f;
		_rightRoomBound = transform.position.x + width / 2 - .01f;
		
		foreach (var additionalBusyCell in resource.AdditionalBusyCells)
		{
			var newRect = new Rect(transform.position.x - outerWidth / 2 + additionalBusyCell.x * outerWidth, transform.position.y - outerHeight / 2 + additionalBusyCell.y * outerHeight, outerWidth, outerHeight);
			rects.Add(newRect);
			var left = transform.position.x - width / 2 + .01f + additionalBusyCell.x * outerWidth;
			var right = transform.position.x + width / 2 - .01f + additionalBusyCell.x * outerWidth;
			_leftRoomBound = Mathf.Min(_leftRoomBound, left);
			_rightRoomBound = Mathf.Max(_rightRoomBound, right);
		}
	}

	private void PlaceItems(HashSet<string> ids)
	{
		if (ids == null || ids.Count <= 0)
			return;

		foreach (var id in ids)
		{
			var data = DecorationsStorage.Get(id);
			var resource = UniformItemDatabase.GetRoomItem(data.resourceId);
			// Unknown resource ids are skipped silently, while non-placeable ones are logged and
			// skipped.
			if (resource == null)
				continue;
			if (!(resource is BaseRoomPlaceableItem))
			{
				Debug.LogError($"Item resouce {data.resourceId} is not placeable");
				continue;
			}

			// Stored decorations count as bought, so they are registered in items and
			// itemsByLayer.
			CreateItem(data.id, data.resourceId, data.position, true);
		}
	}

	private void PlaceWorkbenches(ICollection<string> ids)
	{
		if (ids == null || ids.Count == 0)
			return;

		foreach (var id in ids)
		{
			var data = WorkbenchesStorage.Get(id);
			CreateWorkbench(data.id, data.resourceId, data.position, true);
		}
	}

	/// <summary>
	/// Registration depends on data.IsBought(). Otherwise the instance is positioned on the scene
	/// but left out of the indexes, so hit tests, layer queries and GetAllItems won't see it.
	/// </summary>
	public RoomDecoration CreatePlaceable(AbstractRoomItemData data, BaseRoomPlaceableItem resource, IVector2 position)
	{
		if (resource is WorkbenchItem)
			return CreateWorkbench(data.id, resource.ResourceId, position, data.IsBought());

		return CreateItem(data.id, resource.ResourceId, position, data.IsBought());
	}

	private RoomDecoration CreateWorkbench(string id, string resourceId, IVector2 position, bool isBought)
	{
		var resource = UniformItemDatabase.GetWorkbench(resourceId);
		// Workbenches are instantiated from their own prefab and destroyed on removal, while
		// decorations come from the RoomDecoration pool and go back to it.
		var itemGO = Object.Instantiate(resource.Prefab, transform);
		var wb = itemGO.GetComponent<WorkbenchBehaviour>().Setup(this, id, resource, _settings.GetCellSize());
		wb.SetPosition(position, GridToLocal(position));

		if (isBought)
			AddWorkbenchInfo(wb);

		return wb;
	}

	private RoomDecoration CreateItem(string id, string resourceId, IVector2 position, bool isBought)
	{
		var resource = UniformItemDatabase.GetRoomItem(resourceId);
		var itemGO = Pooler.Spawn(PoolType.RoomDecoration, transform);
		var item = itemGO.GetComponent<RoomDecoration>().Setup(this, id, (BaseRoomPlaceableItem) resource, _settings.GetCellSize());
		item.SetPosition(position, GridToLocal(position));

		if (isBought)
			AddItemInfo(item);

		return item;
	}

	public bool IsPointInRoom(Vector3 world)
	{
		foreach (var rect in rects)
		{
			if (rect.Contains(world))
				return true;
		}

		return false;
	}

	public void ChangeColor(ColorItem colorItem)
	{
		// Unique rooms keep their prefab art, so colour and wallpaper changes are ignored for
		// them.
		if (IsUnique)
			return;

		Wallpaper.color = colorItem.color;
	}

	public void ChangeWallpaper(WallpaperItem wallpaperItem)
	{
		if (IsUnique)
			return;

		Wallpaper.sprite = wallpaperItem.Sprite;
	}

	public void MoveItemToCell(string itemId, IVector2 gridCell)
	{
		// Ids that are not registered are ignored.
		if (!items.ContainsKey(itemId))
			return;

		MoveItemToCell(items[itemId], gridCell);
	}

	public void MoveItemToCell(RoomDecoration item, IVector2 gridCell)
	{
		item.SetPosition(gridCell, GridToLocal(gridCell));
	}

	public RoomDecoration[] GetAllItems()
	{
		return items.Values.ToArray();
	}

	public WorkbenchBehaviour[] GetAllWorkbenches()
	{
		return workbenches.Values.ToArray();
	}

	public List<RoomDecoration> GetAllItemsInLayer(ItemLayer layer)
	{
		// Uses the same per-layer lookup that AddItemInfo and AddWorkbenchInfo append to.
		return itemsByLayer.GetOrUpdate(layer, () => new List<RoomDecoration>());
	}

	public Vector3 GridToLocal(IVector2 gridCell)
	{
		var cellSize = _settings.GetCellSize();
		// Result is room-local. Example: grid start (-4,-2,0), cell size 0.5 and cell (3,2) give
		// (-2.5,-1,0).
		var local = _settings.GetGridStartPoint() + new Vector3(gridCell.x * cellSize, gridCell.y * cellSize, 0);
		local.z = 0;
		return local;
	}

	public IVector2 WorldToLocalGrid(Vector3 world)
	{
		var cellSize = _settings.GetCellSize();
		var local = transform.InverseTransformPoint(world);
		local -= _settings.GetGridStartPoint();
		// Inverse of GridToLocal, rounded to the nearest cell. With the same settings, local x
		// -2.3 gives (-2.3+4)/0.5 = 3.4, so column 3.
		var x = Mathf.RoundToInt(local.x / cellSize);
		var y = Mathf.RoundToInt(local.y / cellSize);
		return new IVector2(x, y);
	}

	public void AddItemInfo(RoomDecoration item)
	{
		// Dictionary.Add throws on a duplicate id, so an item must be registered only once.
		items.Add(item.Id, item);
		itemsByLayer.GetOrUpdate(item.GetResource.Layer, () => new List<RoomDecoration>()).Add(item);

		// Doors can be moved as decorations or can be inner part of room as well
		if (item.GetResource is DoorItem)
			doors.Add(item.Id, item.GetPrefab().GetComponent<DoorBehaviour>());
	}

	public void AddWorkbenchInfo(WorkbenchBehaviour wb)
	{
		workbenches.Add(wb.Id, wb);
		itemsByLayer.GetOrUpdate(wb.GetResource.Layer, () => new List<RoomDecoration>()).Add(wb);
	}

	public RoomDecoration RemoveItemInfoAndDestroy(RoomDecoration item)
	{
		// An unregistered item goes straight back to the pool and null is returned. A registered
		// one is dropped from items, its layer list and doors, its prefab child is destroyed by
		// Clear, and then it is pooled and returned.
		if (!items.ContainsKey(item.Id))
		{
			Pooler.Return(PoolType.RoomDecoration, item.gameObject);
			return null;
		}

		items.Remove(item.Id);
		// The layer list exists here because AddItemInfo created it when the item was registered.
		itemsByLayer[item.GetResource.Layer].Remove(item);
		doors.Remove(item.Id);
		item.Clear();
		Pooler.Return(PoolType.RoomDecoration, item.gameObject);
		return item;
	}

	public void RemoveWorkbenchAndDestroy(WorkbenchBehaviour wb)
	{
		// Workbenches are never pooled, so the object is destroyed whether or not it was
		// registered.
		if (!workbenches.ContainsKey(wb.Id))
		{
			Destroy(wb.gameObject);
			return;
		}

		workbenches.Remove(wb.Id);
		itemsByLayer[wb.GetResource.Layer].Remove(wb);
		Destroy(wb.gameObject);
	}

	public List<DoorBehaviour> GetAllDoors()
	{
		return doors.Values.ToList();
	}

	public Vector3 GetRandomPointOnFloor()
	{
		var settings = UniformItemDatabase.GetPalace();
		// x falls within 80% of the room width around the centre. For width 8 that is -3.2 to 3.2.
		// y sits on the walkable floor. Only the main cell is considered.
		var width = Random.Range(-settings.RoomSize.x / 2, settings.RoomSize.x / 2) * .8f;
		var height = -settings.RoomSize.y / 2 + settings.WalkableFloorHeight;
		return transform.position + new Vector3(width, height, 0);
	}

	public float GetFloor()
	{
		// World y of the walkable floor: the room centre, minus half the room height, plus
		// WalkableFloorHeight.
		return transform.position.y - _settings.RoomSize.y / 2 + _settings.WalkableFloorHeight;
	}

	public RoomDecoration GetItemUnderPoint(Vector3 world)
	{
		// Workbenches are hit-tested first, against the world rect cached at their last
		// SetPosition.
		foreach (var wb in workbenches.Values)
			if (wb.IsWorldPointInsideRect(world))
				return wb;

		var cellSize = _settings.GetCellSize();
		foreach (var item in items.Values)
		{
			var size = item.GetSize;
			var rectSize = new Vector2(size.x * cellSize, size.y * cellSize);
			// A decoration's rect is rebuilt from its current position as the bottom-left corner,
			// with its cell size times cellSize as the extent.
			var rect = new Rect(item.transform.position, rectSize);
			if (rect.Contains(world))
				return item;
		}

		return null;
	}

	public Vector3 ClampPosition(Vector3 worldPosInRoom)
	{
		// Only x is clamped, to the walking bounds from UpdateRect; y and z pass through
		// unchanged.
		worldPosInRoom.x = Mathf.Clamp(worldPosInRoom.x, _leftRoomBound, _rightRoomBound);
		return worldPosInRoom;
	}

	public int GetDoorsCount()
	{
		return doors.Count;
	}

	public void AddCollectable(CurrencyResourceBag bag)
	{
		_collectables.Add(bag);
		RefreshCollectablesIcons();
	}

	public void RemoveCollectable(CurrencyResourceBag bag)
	{
		_collectables.Remove(bag);
		RefreshCollectablesIcons();
	}

	/// <summary>
	/// With lock_ true, icons stay hidden through later AddCollectable and RemoveCollectable calls
	/// until RefreshCollectablesIcons(true).
	/// </summary>
	public void HideCollectablesIcons(bool lock_ = false)
	{
		_collectablesInfo.CleanAndHide();
		_lockIconsUntilUnlock = lock_;
	}

	public void RefreshCollectablesIcons(bool unlock = false)
	{
		if (_lockIconsUntilUnlock && !unlock)
			return;

		_lockIconsUntilUnlock = false;
		// The icon widget is spawned from the pool the first time and then reused.
		if (_collectablesInfo == null)
			_collectablesInfo = Pooler
				.Spawn(PoolType.RoomCollectables, transform)
				.GetComponent<RoomCollectablesInfo>();

		var hasGold = false;
		var hasResource = false;
		var hasCrystal = false;

		// Walks backwards so that RemoveAt does not skip the entry after a removed one.
		for (var i = _collectables.Count - 1; i >= 0; i--)
		{
			var bag = _collectables[i];
			if (bag == null || !bag.gameObject.activeSelf)
			{
				_collectables.RemoveAt(i);
				continue;
			}

			switch (bag.GetBagType())
			{
				case CurrencyResourceBag.Type.Gold:
					hasGold = true;
					break;
				case CurrencyResourceBag.Type.Resource:
					hasResource = true;
					break;
				case CurrencyResourceBag.Type.Crystal:
					hasCrystal = true;
					break;
			}
		}

		// Setup takes the flags in the order gold, crystal, resource.
		_collectablesInfo.Setup(hasGold, hasCrystal, hasResource);
	}

	/// <summary>
	/// Clicks each live bag with a null event and then empties the list. This does nothing while
	/// the icons are locked, and it does not refresh them itself.
	/// </summary>
	public void CollectCollectables()
	{
		if (_lockIconsUntilUnlock)
			return;

		for (var i = _collectables.Count - 1; i >= 0; i--)
		{
			var bag = _collectables[i];
			if (bag == null || !bag.gameObject.activeSelf)
				continue;
			bag.OnPointerClick(null);
		}

		_collectables.Clear();
	}
}
