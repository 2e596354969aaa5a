/*
 * A placeable room object that shows its resource either as a sprite on Image or as an
 * instantiated prefab child. It records its grid cell and a world rect whose bottom-left corner is
 * the transform position, with size in cells times cellSize. RoomBehaviour calls Setup first and
 * then SetPosition. The anchor properties derive top, bottom, left and right midpoints from the
 * same corner and size.
 */
using ExEvent;
using LastHero.Network.Data;
using UnityEngine;

public class RoomDecoration : EventBehaviour
{
	public SpriteRenderer Image;

	protected BaseRoomPlaceableItem resource;
	protected IVector2 position;

	private GameObject prefabInstance;
	protected string id;
	protected float cellSize;
	protected Rect worldRect;
	protected RoomBehaviour room;

	public virtual BaseRoomPlaceableItem GetResource => resource;
	public IVector2 GetSize => resource.Size;
	public IVector2 GetPosition => position;
	public string Id => id;
	public string RoomId => room.Id;
	/// <summary>
	/// An item counts as bought only when it has a real id: not null and not the fake one.
	/// </summary>
	public bool IsBought => id != null && id != AbstractRoomItemData.FAKE_ID;

	public Vector3 WorldTopPosition
	{
		get
		{
			var pos = transform.position;
			pos.x += GetSize.x * cellSize / 2;
			pos.y += GetSize.y * cellSize;
			return pos;
		}
	}

	public Vector3 WorldBottomPosition
	{
		get
		{
			var pos = transform.position;
			pos.x += GetSize.x * cellSize / 2;
			return pos;
		}
	}

	public Vector3 WorldLeftPosition
	{
		get
		{
			var pos = transform.position;
			pos.y += GetSize.y * cellSize / 2;
			return pos;
		}
	}

	public Vector3 WorldRightPosition
	{
		get
		{
			var pos = transform.position;
			pos.x += GetSize.x * cellSize;
			pos.y += GetSize.y * cellSize / 2;
			return pos;
		}
	}

	public virtual AbstractRoomItemData Data => DecorationsStorage.Get(Id);

	protected override void Awake()
	{
		// Event registration in the base class runs only for subclasses that override
		// IsEventBeahiour to return true.
		if (IsEventBeahiour())
			base.Awake();
	}

	protected override void OnDestroy()
	{
		if (IsEventBeahiour())
			base.OnDestroy();
	}

	public RoomDecoration Setup(RoomBehaviour roomBehaviour, string id, BaseRoomPlaceableItem resource, float cellSize)
	{
		room = roomBehaviour;
		this.id = id;
		this.cellSize = cellSize;
		this.resource = resource;
		// A sprite takes its sorting order from the resource layer. A prefab is spawned as a child
		// at this position and is destroyed later by Clear.
		if (resource.DisplayType == ItemDisplayType.Sprite)
		{
			Image.gameObject.SetActive(true);
			Image.sprite = resource.Sprite;
			Image.sortingOrder = DrawOrder.GetOrder(resource.Layer);
		}
		else if (resource.DisplayType == ItemDisplayType.Prefab)
		{
			Image.gameObject.SetActive(false);
			prefabInstance = Instantiate(resource.Prefab, transform.position, Quaternion.identity, transform);
		}

		return this;
	}

	protected virtual bool IsEventBeahiour()
	{
		return false;
	}

	public virtual void SetPosition(IVector2 gridCell, Vector3 gridToLocal)
	{
		transform.localPosition = gridToLocal;
		position = gridCell;
		// worldRect is captured at the time of the call, so it reflects the room's placement at
		// that moment.
		worldRect = new Rect(transform.position.x, transform.position.y, resource.Size.x * cellSize,
			resource.Size.y * cellSize);
	}

	public bool IsWorldPointInsideRect(Vector3 worldPoint)
	{
		return worldRect.Contains(worldPoint);
	}

	public bool CollideWithLayer(ItemLayer layer)
	{
		// Flag test that passes only if every bit of layer is in CollideWithMask. Mask 0b0110 with
		// layer 0b0100 gives true, and with layer 0b0011 gives false.
		return (resource.CollideWithMask & layer) == layer;
	}

	public void Clear()
	{
		if (prefabInstance != null)
		{
			Destroy(prefabInstance);
			prefabInstance = null;
		}
	}

	public GameObject GetPrefab()
	{
		return prefabInstance;
	}

	public void SetId(string newId)
	{
		id = newId;
	}
}
