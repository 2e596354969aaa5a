/*
 * Tracks which palace room the world camera is over and turns camera, editor, window and storage
 * events into navigation intents. Update polls every 0.2 s of unscaled time. It does so only while
 * the last OnZoomChanged flags say the camera is close enough to enter a room; it then maps the
 * camera position to a cell and raises ExitRoom/EnterRoom when the room under it changes. Drag-end
 * and pinch-end handlers snap the camera onto a nearby room through IntentZoomToPoint, and
 * lastAnchoredCell remembers the previous snap so the next drag can be extrapolated. A storage
 * item chosen outside the editors waits in itemToPlace until room editing starts, when LateUpdate
 * hands it to RoomEditor.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ExEvent;
using LastHero.Network.Data;

public class CameraNavigationManager : EventBehaviour
{
	/// <summary>
	/// Set in Awake; the static IsCloseEnoughToRoomZoom reads through it, so it must not be called
	/// before this component has woken.
	/// </summary>
	static CameraNavigationManager _instance;

	/// <summary>
	/// A set, so a window type opened twice counts once and a single close unblocks it; while
	/// non-empty, double-clicking a room does not zoom.
	/// </summary>
	readonly HashSet<WindowType> blockedByWindow = new HashSet<WindowType>();

	const AnchorType DefaultNavigationAnchor = AnchorType.BiggerThanOneRoom;	
	const AnchorType DefaultCloseAnchor = AnchorType.TwoRooms;

	/// <summary>
	/// Cell of the room the camera last settled on; OnEndCameraDrag uses it as the origin of the
	/// drag direction and clears it after every snap.
	/// </summary>
	IVector2 lastAnchoredCell = null;

	bool isEditingPalace = false;
	bool isEditingRoom = false;

	Camera worldcamera;
	WorldCamera worldcameraScript;

	RoomBehaviour currentRoom = null;

	float checkTimer = 0;
	AbstractRoomItemData itemToPlace = null;

	/// <summary>
	/// While true, itemToPlace survives room exits and the first completed plain auto-anchor, which
	/// clears this flag instead of the item.
	/// </summary>
	bool _isNavigatingAroundToPlaceItem = false;

	bool _isCloseEnoughToZoomRoom = false;
	bool _isCloseEnoughToEnterRoom = false;

	protected override void Awake()
	{
		base.Awake();
		_instance = this;
		// Index 0 of the tagged array throws if no object carries the WorldCamera tag.
		worldcamera = GameObject.FindGameObjectsWithTag("WorldCamera")[0].GetComponent<Camera>();
		worldcameraScript = worldcamera.GetComponent<WorldCamera>();
	}

	void Update()
	{
		// Unscaled time keeps the room check running when Time.timeScale is 0.
		checkTimer -= Time.unscaledDeltaTime;

		if (checkTimer > 0)
			return;

		// Throttles the room lookup to about five times per second.
		checkTimer = 0.2f;

		// Для background если не нужен зум отменяем дальше работу
		if (CheckZoom() == false)
			return;

		var cell = PalaceBehaviour.PositionToCell(worldcamera.transform.position);

		var room = Singleton<PalaceBehaviour>.Instance.GetRoomBehaviour (cell);

		// Also returns when the camera is over no room and was over none before.
		if (room == currentRoom) 
			return;

		// Exit is raised before enter so listeners see the old room leave first.
		if (currentRoom != null) {
			ExitCurrentRoom();
		}

		if (room != null) {
			EnterRoom(room);
		}

		currentRoom = room;
	}

	void LateUpdate()
	{
		// Runs after every Update of the frame, so the item waits until the room editor's
		// StartEdit has set isEditingRoom.
		if (isEditingRoom && itemToPlace != null) {
			RoomEditor.Instance.PlaceItemFromStorage(itemToPlace);
			itemToPlace = null;
		}
	}

	bool CheckZoom()
	{
		// Leaving zoom range exits the room here, because Update stops doing lookups once this
		// returns false.
		if (_isCloseEnoughToEnterRoom == false && currentRoom != null)
		{   // Если мы ВЫБЫЛИ из зоны комнаты - мы выходим из комнаты!
			ExitCurrentRoom();
		}

		return _isCloseEnoughToEnterRoom;
	}

	void ExitCurrentRoom()
	{
		NavigationEvents.ExitRoom.CallAsync(currentRoom);
		currentRoom = null;

		// Если идет поиск подходящей комнаты под предмет в хранилище не сбрасываем предмек
		if (_isNavigatingAroundToPlaceItem)
			return;

		// A normal room exit drops any pending item.
		itemToPlace = null;
	}

	void EnterRoom(RoomBehaviour room)
	{		
		NavigationEvents.EnterRoom.CallAsync(room);
	}

	public static bool IsCloseEnoughToRoomZoom()
	{
		return _instance._isCloseEnoughToZoomRoom;
	}

	[ExEventHandler(typeof(PalaceEditorEvents.StartEdit))]
	protected void OnPalaceStartEdit(BaseEvent e)
	{
		isEditingPalace = true;
	}

	[ExEventHandler(typeof(PalaceEditorEvents.FinishEdit))]
	protected void OnPalaceFinishEdit(BaseEvent e)
	{
		isEditingPalace = false;
	}

	[ExEventHandler(typeof(RoomEditorEvents.StartEdit))]
	protected void OnRoomStartEdit(BaseEvent e)
	{
		isEditingRoom = true;
	}

	[ExEventHandler(typeof(RoomEditorEvents.FinishEdit))]
	protected void OnRoomFinishEdit(BaseEvent e)
	{
		isEditingRoom = false;

		// Re-raises EnterRoom for the room still under the camera so its listeners reactivate
		// after editing.
		if (currentRoom != null) {
			EnterRoom(currentRoom);
		}
	}

	[ExEventHandler(typeof(PalaceEvents.OnRoomDoubleClicked))]
	protected void OnRoomSelected(PalaceEvents.OnRoomDoubleClicked e)
	{
		if (blockedByWindow.Count > 0)
			return;

		if(!isEditingPalace && !isEditingRoom)
		{
			NavigationEvents.IntentZoomToPoint.CallAsync(e.room.transform.position, AnchorType.BiggerThanOneRoom, true);
		}
	}

	[ExEventHandler(typeof(PalaceEditorEvents.SelectRoom))]
	protected void OnSelectRoom(PalaceEditorEvents.SelectRoom e)
	{
		RoomBehaviour room = Singleton<PalaceBehaviour>.Instance.GetRoomBehaviour (e.RoomCell);
		
		// Unique rooms cannot be opened for editing from the palace editor.
		if (room == null || room.IsUnique) return;
		
		isEditingPalace = false;
		PalaceEditor.Instance.StopEdit (false);
		NavigationEvents.IntentEditRoom.CallAsync (room);
	}


	[ExEventHandler(typeof(WorldTouchEvents.MultitouchZoomEnd))]
	void OnEndMultitouchZoom(WorldTouchEvents.MultitouchZoomEnd e)
	{
		if (isEditingRoom)
			return;

		// A pinch that ended zooming out never snaps to a room.
		if (e.ZoomDirection == ZoomingDirection.ZoomOut) 
			return;

		var cell = PalaceBehaviour.PositionToCell(e.World);
		
		if (Singleton<PalaceBehaviour>.Instance.GetRoomBehaviour (cell) == null) 
			return;

		// Snaps to the cell's position, but only when the camera is already close enough for room
		// zoom.
		var toPosition = PalaceBehaviour.CellToPosition(cell);

		if(IsCloseEnoughToRoomZoom()) {
			NavigationEvents.IntentZoomToPoint.CallAsync(toPosition, AnchorType.TwoRooms, true);
		}
	}

	[ExEventHandler(typeof(CameraEvents.OnFinishCameraAutoAnchorToRoom))]
	void OnCameraFinishedZoom(CameraEvents.OnFinishCameraAutoAnchorToRoom e)
	{
		var room = Singleton<PalaceBehaviour>.Instance.GetRoomBehaviour(e.Room);
		// Reached after an IntentEditRoom zoom anchored on a room cell, so the editor opens once
		// the camera has arrived.
		RoomEditor.Instance.StartEdit(room);

		lastAnchoredCell = room.Cell;
	}

	[ExEventHandler(typeof(CameraEvents.OnFinishCameraAutoAnchor))]
	void OnCameraFinishedSmpleZoom(CameraEvents.OnFinishCameraAutoAnchor e)
	{
		// Определяем комнату в которую мы входили если она есть
		var cell = PalaceBehaviour.PositionToCell(e.World);
		var room = Singleton<PalaceBehaviour>.Instance.GetRoomBehaviour(cell);
		
		if(room != null)
		{
			lastAnchoredCell = cell;
		}

		// The first anchor after navigation starts only consumes the flag, keeping the item; any
		// later anchor discards it.
		if (_isNavigatingAroundToPlaceItem) {
			_isNavigatingAroundToPlaceItem = false;
			return;
		}

		itemToPlace = null;
	}

	[ExEventHandler(typeof(WorldTouchEvents.DragEnd))]
	void OnEndCameraDrag(WorldTouchEvents.DragEnd e)
	{
		if (isEditingRoom)
			return;

		// A drag ending shortly after a zoom-out pinch forgets the anchor and does not snap.
		if(e.ZoomDirection == ZoomingDirection.ZoomOut && e.IsZoomCooldown)
		{
			lastAnchoredCell = null;
			return;
		}

		if (_isCloseEnoughToZoomRoom == false) {
			lastAnchoredCell = null;
			return;
		}

		var cells = new Queue<IVector2> ();
		var currentCell = PalaceBehaviour.PositionToCell(e.CameraPosition);
		var targetCell  = PalaceBehaviour.PositionToCell(e.CameraLeadPosition);

		// Candidates continue the drag from the last anchored cell. Example: last (2,3), target
		// (3,3) gives xx=1, yy=0, queue (3,3),(4,3),(4,3),(3,3),(3,3),(2,3), then the current
		// cell; duplicates are harmless because the first cell holding a room wins.
		if (lastAnchoredCell != null) { // comparing to null of kv value
			cells.Enqueue(targetCell); // variant 1
			int xx = targetCell.x - lastAnchoredCell.x;
			int yy = targetCell.y - lastAnchoredCell.y;

			cells.Enqueue( new IVector2(targetCell.x + xx, targetCell.y + yy));
			cells.Enqueue( new IVector2(targetCell.x + xx, targetCell.y));
			cells.Enqueue( new IVector2(targetCell.x     , targetCell.y + yy));
			cells.Enqueue( new IVector2(lastAnchoredCell.x + xx, lastAnchoredCell.y));
			cells.Enqueue( new IVector2(lastAnchoredCell.x     , lastAnchoredCell.y + yy));
		}

		// The cell under the camera is the last resort and keeps the queue non-empty for the
		// do-while.
		cells.Enqueue (currentCell);

		do
		{
			IVector2 cell = cells.Dequeue();

			var room = Singleton<PalaceBehaviour>.Instance.GetRoomBehaviour (cell);
			if (room == null) {
				continue;
			}

			var toPosition = PalaceBehaviour.CellToPosition(cell);
			SharedAudio.View();

			NavigationEvents.IntentZoomToPoint.CallAsync(toPosition, AnchorType.TwoRooms, true);
			lastAnchoredCell = null;
			return;
		} while (cells.Count > 0);

		// Reached only when no candidate holds a room; without a previous anchor the camera stays
		// where the drag left it.
		if(lastAnchoredCell != null) {
			var toPosition = PalaceBehaviour.CellToPosition(lastAnchoredCell);
			
			SharedAudio.View();

			NavigationEvents.IntentZoomToPoint.CallAsync(toPosition, AnchorType.TwoRooms, true);
			lastAnchoredCell = null;
			return;
		}
	}

	[ExEventHandler(typeof(WindowsEvents.WindowIsOpening))]
	void OnWindowOpening(WindowsEvents.WindowIsOpening e)
	{
		if (e.BlockWorldCamera) {
			blockedByWindow.Add (e.Type);
		}
	}

	[ExEventHandler(typeof(WindowsEvents.WindowIsClosed))]
	void OnWindowClosing(WindowsEvents.WindowIsClosed e)
	{
		if (e.BlockWorldCamera) {
			blockedByWindow.Remove(e.Type);
		}
	}

	/// <summary>
	/// Leaving palace editing recentres the camera on the palace.
	/// </summary>
	[ExEventHandler(typeof(PalaceEditorEvents.FinishEdit))]
	void PalaceEditorStopped(PalaceEditorEvents.FinishEdit e)
	{
		worldcameraScript.ZoomTopalaceCenter();
	}

	[ExEventHandler(typeof(PalaceEditorEvents.StartEdit))]
	void PalaceEditorStarted(PalaceEditorEvents.StartEdit e)
	{
		worldcameraScript.ZoomOut(AnchorType.SixRooms);
	}

	[ExEventHandler(typeof(RoomEditorEvents.FinishEdit))]
	void RoomEditorFinished(RoomEditorEvents.FinishEdit e)
	{
		// ZoomOut does nothing if the camera is already at or beyond the TwoRooms size.
		worldcameraScript.ZoomOut(AnchorType.TwoRooms);
	}

	[ExEventHandler(typeof(StorageEvents.ItemChoosed))]
	void StorageItemChoosed(StorageEvents.ItemChoosed e)
	{
		if (isEditingRoom || isEditingPalace)
			return;
		// Non-workbench items always qualify; a workbench qualifies only if the current room has
		// no workbenches yet.
		bool shouldPlaceItemInTheCurrentRoom = 
			(!e.IsWorkbench || (currentRoom != null && currentRoom
				.GetAllWorkbenches().Length == 0));
		bool isDistanceToSeeRoomEnough = currentRoom != null
		                              && IsCloseEnoughToRoomZoom ()
		                              && !currentRoom.IsUnique;

		// Editing the current room leads through IntentEditRoom to StartEdit, after which
		// LateUpdate places the item.
		if (isDistanceToSeeRoomEnough && shouldPlaceItemInTheCurrentRoom) {
			itemToPlace = e.Item;
			NavigationEvents.IntentEditRoom.CallAsync(currentRoom);
		} else {
			itemToPlace = e.Item;
			// Otherwise the palace editor lets the player pick a room, and the camera pulls back
			// to the palace centre; DontZoomout is false so it may zoom out.
			PalaceEditor.Instance.StartSelectRoomToZoom (e.IsWorkbench);
			_isNavigatingAroundToPlaceItem = true;
			NavigationEvents.IntentZoomToPoint.CallAsync(Singleton<PalaceBehaviour>.Instance.GetCenterPoint(), AnchorType.SixRooms, false);
		}
	}

	[ExEventHandler(typeof(CameraEvents.OnZoomChanged))]
	void ZoomChanged(CameraEvents.OnZoomChanged e)
	{
		// Both flags come from the zoom event; Update and the snap handlers read them.
		_isCloseEnoughToZoomRoom = e.IsClose;
		_isCloseEnoughToEnterRoom = e.IsCloseEnoughToEnterRoom;
	}
}
