/*
 * Drives room editing from world touches. A long press on an item, once the progress indicator
 * completes, either asks navigation to edit the room under it and, on the StartEdit event, opens
 * this window and edits that same item, or, while already editing, starts editing the item under
 * the point. Drag events toggle a placing state that shows the item buttons, wired to the room
 * editor's actions, and blocks new long presses.
 */
using UI.Windows;
using UnityEngine;

public class RoomEditorWindow : BaseWindow
{
	public static RoomEditorWindow Instance;

	public RoomEditorItemButtons ItemButtons;

	public ColorPalette Palette;

	public PressProgress Press;

	private bool isLongPressing;

	private float longPressTime;

	private Vector3 longPressPosition;

	private bool editItemAfterZoom;

	private new Camera worldcamera;

	private bool isPlacingItem;

	private bool isEditingRoom;

	protected override void Awake()
	{
		base.Awake();
		Instance = this;
		// Requires at least one object tagged WorldCamera; the first found is used.
		worldcamera = GameObject.FindGameObjectsWithTag("WorldCamera")[0].GetComponent<Camera>();
		ItemButtons.OnAccept += Singleton<RoomEditor>.Instance.AcceptItem;
		ItemButtons.OnCancel += Singleton<RoomEditor>.Instance.CancelItem;
		ItemButtons.OnStorage += Singleton<RoomEditor>.Instance.StorageItem;
		ItemButtons.SetCamera(worldcamera);
		Press.gameObject.SetActive(value: false);
	}

	private void Update()
	{
		if (!isLongPressing)
		{
			return;
		}
		longPressTime += Time.deltaTime;
		// The indicator appears only after 0.2 s, so short taps show nothing; Press.SetTime
		// reports when the press is complete.
		if (longPressTime > 0.2f && !Press.gameObject.activeSelf)
		{
			Vector3 viewportPoint = worldcamera.WorldToViewportPoint(longPressPosition);
			Press.Setup(viewportPoint);
		}
		if (Press.SetTime(longPressTime))
		{
			isLongPressing = false;
			Press.Hide();
			OnLongPressComplete();
		}
	}

	private void OnLongPressComplete()
	{
		if (!isEditingRoom)
		{
			RoomBehaviour roomBehaviour = Singleton<PalaceBehaviour>.Instance.FindRoomByWorldCoordinates(longPressPosition);
			if (roomBehaviour)
			{
				ExEvent.NavigationEvents.IntentEditRoom.CallAsync(roomBehaviour);
				// Remembered so that OnStart, after the zoom into the room, also opens the pressed
				// item.
				editItemAfterZoom = true;
			}
		}
		else if (!isPlacingItem)
		{
			Singleton<RoomEditor>.Instance.StartEditItemUnderPoint(longPressPosition);
		}
	}

	public void FinishEditPressed()
	{
		if (isEditingRoom)
		{
			Close();
			Singleton<RoomEditor>.Instance.FinishEdit();
		}
	}

	public void ShopButtonPressed()
	{
		ShopWindow.Instance.Show();
	}

	public void WorkbenchesShopButtonPressed()
	{
		if (Singleton<RoomEditor>.Instance.CanPlaceWorkbench())
		{
			WorkbenchShopWindow.Instance.Show();
		}
		else
		{
			MessageWindow.Show(TranslationManager.GetTranslation("message.roomeditor.wbalready"));
		}
	}

	private void Show()
	{
		if (base.gameObject.activeSelf)
		{
			ExEvent.WindowsEvents.WindowIsOpening.Call(base.WindowType, IsBlockingWorkdCamera, isLowPass: false);
		}
		ShowWindow();
		editItemAfterZoom = false;
		isEditingRoom = true;
	}

	private void Close()
	{
		Palette.Hide();
		CloseWindow();
		isEditingRoom = false;
	}

	[ExEvent.ExEventHandler(typeof(ExEvent.RoomEditorEvents.FinishEdit))]
	private void OnFinish(ExEvent.BaseEvent e)
	{
		Close();
	}

	[ExEvent.ExEventHandler(typeof(ExEvent.RoomEditorEvents.StartEdit))]
	private void OnStart(ExEvent.BaseEvent e)
	{
		if (editItemAfterZoom)
		{
			Show();
			// The flag was read before Show cleared it; the "Show" trigger is reset and the item
			// under the stored press point is opened.
			_windowAnimator.ResetTrigger("Show");
			Singleton<RoomEditor>.Instance.StartEditItemUnderPoint(longPressPosition);
		}
		else
		{
			Show();
		}
	}

	[ExEvent.ExEventHandler(typeof(ExEvent.WorldTouchEvents.StartLongPress))]
	private void OnStartLongPress(ExEvent.WorldTouchEvents.StartLongPress e)
	{
		if (!isEditingRoom)
		{
			// Outside edit mode a press counts only when zoomed close enough and an item lies
			// under the point in a room; in edit mode only when nothing is being placed and the
			// editor finds an item there.
			if (!CameraNavigationManager.IsCloseEnoughToRoomZoom())
			{
				return;
			}
			RoomBehaviour roomBehaviour = Singleton<PalaceBehaviour>.Instance.FindRoomByWorldCoordinates(e.World);
			if (roomBehaviour == null || !roomBehaviour.GetItemUnderPoint(e.World))
			{
				return;
			}
		}
		else if (isPlacingItem || !Singleton<RoomEditor>.Instance.IsItemUnderPoint(e.World))
		{
			return;
		}
		isLongPressing = true;
		longPressTime = 0f;
		longPressPosition = e.World;
	}

	[ExEvent.ExEventHandler(typeof(ExEvent.WorldTouchEvents.StopLongPress))]
	private void OnStopLongPress(ExEvent.WorldTouchEvents.StopLongPress e)
	{
		// Releasing, like a zoom change, cancels the press without completing it.
		isLongPressing = false;
		Press.gameObject.SetActive(value: false);
	}

	[ExEvent.ExEventHandler(typeof(ExEvent.CameraEvents.OnZoomChanged))]
	private void ZoomChanged(ExEvent.BaseEvent e)
	{
		if (isLongPressing)
		{
			isLongPressing = false;
			Press.gameObject.SetActive(value: false);
		}
	}

	[ExEvent.ExEventHandler(typeof(ExEvent.RoomEditorEvents.StartDragItem))]
	private void OnStartItemDrag(ExEvent.BaseEvent e)
	{
		isPlacingItem = true;
		ItemButtons.Hide();
	}

	[ExEvent.ExEventHandler(typeof(ExEvent.RoomEditorEvents.StopDragItem))]
	private void OnStopItemDrag(ExEvent.RoomEditorEvents.StopDragItem e)
	{
		// A stop arriving with no StartDragItem before it hides the palette and fires StartDrag;
		// either way the buttons show the event's permissions.
		if (!isPlacingItem)
		{
			Palette.Hide();
			_windowAnimator.SetTrigger("StartDrag");
		}
		isPlacingItem = true;
		ItemButtons.Show(e.Decoration, e.CanPlace, e.CanCancel, e.CanStorage);
	}

	[ExEvent.ExEventHandler(typeof(ExEvent.RoomEditorEvents.DraggableRemovedFromScene))]
	private void OnRemoveDraggable(ExEvent.RoomEditorEvents.DraggableRemovedFromScene e)
	{
		// Placing ends only here, which lets long presses start again.
		isPlacingItem = false;
		ItemButtons.Hide();
		_windowAnimator.SetTrigger("StopDrag");
	}
}
