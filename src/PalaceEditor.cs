/*
 * Drives the palace layout editor. It keeps a map of occupied grid cells, lays out tappable room
 * buttons on candidate cells, and turns a tap into a buy, move or select action. Each StartEdit
 * method clears old buttons, fills the buttons dictionary for one mode and raises StartEdit;
 * StopEdit clears them again and resets the pending room. Candidate cells come from
 * GetCellsToExpandPalace, which walks the settings rectangle and keeps free cells that touch an
 * occupied cell edge-on and sit above a built block. Subclasses supply BuyRoomAt and MoveRoomTo
 * and feed the replies back through AddSingleRoom, MoveSingleRoom or RefreshDataAndBuildPalace, so
 * busyCells stays in step with what PalaceBehaviour shows.
 */
using System.Collections;
using System.Collections.Generic;
using LastHero.Network.Data;
using UI.Valuables;
using UniRx.Async;
using UnityEngine;
using ExEvent;
using DG.Tweening;

using Debug = UnityEngine.Debug;

public class PalaceEditor : Singleton<PalaceEditor> {
    [SerializeField] private PalaceSettingsItem _palaceSettings;
    [SerializeField] private GameObject _roomButtonPrefab;
    protected bool isEditingPalace = false;

    /// <summary>
    /// Unscaled time of the latest drag movement or drag end. Button handlers compare against it so
    /// that a drag ending over a button is not taken as a tap.
    /// </summary>
    private float lastDrag = 0f;
    
    /// <summary>
    /// Holds one live button per cell. PlaceButton uses Dictionary.Add, so a second button on the
    /// same cell would throw; that is why every StartEdit method clears the dictionary first.
    /// </summary>
    protected readonly Dictionary<IVector2, GameObject> buttons = new Dictionary<IVector2, GameObject>();

    /// <summary>
    /// Room offered by the constructor in buy or forced-add mode. It is null in swap and select
    /// mode and after StopEdit. Its isSimple flag picks Buy or ForceAdd buttons, and a non-null
    /// uniqueId makes the placement forced.
    /// </summary>
    protected LastHero.Network.Data.PalaceConstructorData.NextRoomData _nextRoom = null;
    private RoomBehaviour _roomToMove = null;
    private bool _forcedToPlace = false;
    
    /// <summary>
    /// Maps each occupied cell to the RoomData covering it. A multi-cell room adds one entry per
    /// cell, all pointing to the same data.
    /// </summary>
    protected System.Collections.Hashtable busyCells = new System.Collections.Hashtable();

    /// <summary>
    /// True for 0.2 seconds after any drag event. For example, if a drag ends at t=10.0, taps until
    /// t=10.2 are ignored.
    /// </summary>
    bool IsDraggingNow => Time.unscaledTime - lastDrag < 0.2f;

    protected override void Awake() {
        base.Awake();
        // Both drag movement and drag end refresh the timestamp, so the 0.2 s window counts from
        // the last movement.
        TouchManager.OnDrag += (p, p2) => {
            lastDrag = Time.unscaledTime;
        };
        TouchManager.OnEndDrag += p => {
            lastDrag = Time.unscaledTime;
        };
    }

    public void StartEditBuyRoom() {
        _nextRoom = Palace.GetConstructor().GetNextRoomBuy();
        // When the constructor has nothing to buy, this returns early and leaves the existing
        // buttons and edit state untouched.
        if (_nextRoom == null) {
            return;
        }

        ClearButtons();
        PlaceAddRoomButtons();

        isEditingPalace = true;
        ExEvent.PalaceEditorEvents.StartEdit.CallAsync();
    }

    public void StartEditAddRoomForce() {
        _nextRoom = Palace.GetConstructor().GetNextUniqueRoom();
        
        ClearButtons();
        // Unlike buy mode, this enters edit mode even when no unique room is pending, which leaves
        // the grid without buttons.
        if (_nextRoom != null) {
            PlaceAddRoomButtons();
        }
        
        isEditingPalace = true;
        ExEvent.PalaceEditorEvents.StartEdit.CallAsync();
    }

    public bool StartEditSwapRoom(RoomBehaviour room) {
        // Throne, storage and worker rooms are refused here. On success _nextRoom is cleared, so
        // IsForcedToPlaceRoom then depends only on _forcedToPlace.
        if (!CanMoveRoom(room)) {
            return false;
        }

        _nextRoom = null;
        ClearButtons();
        _roomToMove = room;
        PlaceSwapButtons();

        isEditingPalace = true;
        ExEvent.PalaceEditorEvents.StartEdit.CallAsync();
        return true;
    }

    public void StartSelectRoomToZoom(bool excludeWorkbenchRooms = false) {
        ClearButtons();
        PlaceSelectRoomButtons(excludeWorkbenchRooms);

        isEditingPalace = true;
        ExEvent.PalaceEditorEvents.StartEdit.CallAsync();
    }

    /// <summary>
    /// Passing sendEvent false leaves edit mode without FinishEdit listeners reacting.
    /// </summary>
    public void StopEdit(bool sendEvent = true) {
        ClearButtons();

        isEditingPalace = false;
        if (sendEvent) {
            ExEvent.PalaceEditorEvents.FinishEdit.CallAsync();
        }

        _nextRoom = null;
        _forcedToPlace = false;
    }

    public bool IsForcedToPlaceRoom() {
        // Forced when SetForcedToPlace was called since the last StopEdit, or when the pending
        // room has a uniqueId. Because && binds tighter than ||, the null check guards the
        // uniqueId read.
        return (_forcedToPlace ||
                _nextRoom != null && _nextRoom.uniqueId != null);
    }

    public void SetForcedToPlace() {
        _forcedToPlace = true;
    }
    
    void ClearButtons() {
        foreach (var btn in buttons.Values) {
            var closureBtn = btn;
            // Each button plays its hide animation and destroys itself afterwards, while the
            // dictionary is emptied at once so new buttons can reuse the same cells immediately.
            btn.GetComponent<RoomButton>().Hide(() => {
                Destroy(closureBtn);
            });
        }

        buttons.Clear();
    }

    void PlaceSwapButtons() {
        // The room's own cell is passed as the ignored cell, so a free cell next only to that cell
        // does not become a target. The own cell is busy, so it is never among the targets and the
        // source button cannot clash with them.
        HashSet<IVector2> placeToMoveCells = GetCellsToExpandPalace(_roomToMove.Cell);
        foreach (var cell in placeToMoveCells) {
            CreateMoveTargetButton(cell);
        }
        
        CreateMoveSourceButton(_roomToMove.Cell);
    }

    void PlaceSelectRoomButtons(bool excludeWorkbenchRooms) {
        HashSet<IVector2> roomCells = GetPlaceableRoomCells(excludeWorkbenchRooms);
        foreach (var cell in roomCells) {
            CreateSelectRoomButton(cell);
        }
    }

    void PlaceAddRoomButtons() {
        HashSet<IVector2> placeToMoveCells = GetCellsToExpandPalace();
        foreach (var cell in placeToMoveCells) {
            // A non-simple room gets a ForceAdd button without a price; a simple room gets a Buy
            // button showing its price.
            if (!_nextRoom.isSimple) {
                CreateForceRoomButton(cell);
            } else {
                CreateBuyRoomButton(cell);
            }
        }
    }

    /// <summary>
    /// Unique rooms are skipped. Each remaining room contributes only its position cell, so a
    /// multi-cell room gets a single select button.
    /// </summary>
    HashSet<IVector2> GetPlaceableRoomCells(bool excludeWorkbenchRooms) {
        var cells = new HashSet<IVector2>();

        List<RoomData> rooms = Palace.GetAllRooms();
        foreach (var room in rooms) {
            if (room.IsUnique) {
                continue;
            }
            
            if (excludeWorkbenchRooms && room.workbenches.Count > 0) {
                continue;
            }

            cells.Add(room.position);
        }

        return cells;
    }
    
    /// <summary>
    /// Scans every cell of the inclusive settings rectangle, row by row, and returns the free cells
    /// that rest on a constructed block and touch a room edge-on. ignoreCell is passed on to
    /// IsRoomNeighbour.
    /// </summary>
    HashSet<IVector2> GetCellsToExpandPalace(IVector2 ignoreCell = null) {
        HashSet<IVector2> res = new HashSet<IVector2>();
        for (int y = _palaceSettings.PalaceBottomLeftLimit.y;
            y <= _palaceSettings.PalaceTopRightLimit.y;
            ++y) {
            for (int x = _palaceSettings.PalaceBottomLeftLimit.x;
                x <= _palaceSettings.PalaceTopRightLimit.x;
                ++x) {
                IVector2 pos = new IVector2(x, y);
                if (busyCells.Contains(pos)) {
                    //Button to place is busy cell -> skip
                    continue;
                }

                // Rows are grouped into blocks of PalaceBlockHeight. With a height of 3, for
                // example, y=4 is block 1 and must lie inside the x range recorded for block 0,
                // while block 0 needs no support. Integer division truncates toward zero, so rows
                // from -1 down to -(height-1) also count as block 0.
                int blockIndex = (y / _palaceSettings.PalaceBlockHeight);
                if (blockIndex >= 1) {
                    var meta = PalaceBehaviour.Instance.GetMeta(blockIndex - 1);
                    if (meta == null) {
                        //Block below is not constructed -> skip
                        continue;
                    }

                    if (pos.x < meta.minX || pos.x > meta.maxX) {
                        //New button is outside of block below -> skip
                        continue;
                    }
                }

                if (!IsRoomNeighbour(pos, ignoreCell)) {
                    //Button is not near any room -> skip
                    continue;
                }
                
                //Button to place is near some busy cells -> accept
                res.Add(pos);
            }
        }

        return res;
    }

    void CreateMoveSourceButton(IVector2 pos) {
        PlaceButton(_roomButtonPrefab, pos, (thisButton, position) => {
            // Tapping the moving room's own cell cancels the move. StopEdit then clears a
            // dictionary that is already empty.
            if (!IsDraggingNow) {
                ClearButtons();
                StopEdit();
            }
        })
            .SetType(RoomButton.Type.Swap)
            .DisableAnimation();
    }

    void CreateMoveTargetButton(IVector2 pos) {
        PlaceButton(_roomButtonPrefab, pos, (thisButton, position) => {
            if (!IsDraggingNow) {
                // The tapped button is removed from the dictionary before ClearButtons, so it only
                // runs its own Hide, whose callback sends the move and then destroys the button.
                thisButton.Hide(() => {
                    MoveRoomTo(_roomToMove.Id, position);
                    Destroy(thisButton.gameObject);
                });
                buttons.Remove(position);
                ClearButtons();
            }
        })
            .SetType(RoomButton.Type.Select);
    }

    void CreateSelectRoomButton(IVector2 pos) {
        PlaceButton(_roomButtonPrefab, pos, (thisButton, position) => {
            if (!IsDraggingNow) {
                // SelectRoom carries the tapped cell to listeners; the editor stays in edit mode
                // until someone calls StopEdit.
                ExEvent.PalaceEditorEvents.SelectRoom.CallAsync(position);
                ClearButtons();
            }
        })
            .SetType(RoomButton.Type.Select);
    }

    void CreateForceRoomButton(IVector2 pos) {
        PlaceButton(_roomButtonPrefab, pos, (thisButton, position) => {
            if (!IsDraggingNow) {
                // Once the hide animation finishes, the room is placed at the tapped cell through
                // BuyRoomAt.
                thisButton.Hide(() => {
                    BuyRoomAt(position);
                    Destroy(thisButton.gameObject);
                });
                ClearButtons();
            }

        })
            .SetType(RoomButton.Type.ForceAdd);
    }

    void CreateBuyRoomButton(IVector2 pos) {
        PlaceButton(_roomButtonPrefab, pos, (thisButton, position) => {
            if (!IsDraggingNow) {
                thisButton.Hide(() => {
                    BuyRoomAt(position);
                    Destroy(thisButton.gameObject);
                });
                buttons.Remove(position);
                ClearButtons();
            }
        })
            .SetType(RoomButton.Type.Buy)
            .SetPrice(_nextRoom.price);
    }

    /// <summary>
    /// Checks only the four edge neighbours, clipped to the settings rectangle. For (0,0) it tests
    /// (0,-1), (-1,0), (1,0) and (0,1), skipping the corners and the cell itself. A busy cell equal
    /// to the ignored cell does not count.
    /// </summary>
    bool IsRoomNeighbour(IVector2 pos, IVector2 ignore = null) {
        int lowX = Mathf.Max(pos.x - 1, _palaceSettings.PalaceBottomLeftLimit.x);
        int highX = Mathf.Min(pos.x + 1, _palaceSettings.PalaceTopRightLimit.x);
        int lowY = Mathf.Max(pos.y - 1, _palaceSettings.PalaceBottomLeftLimit.y);
        int highY = Mathf.Min(pos.y + 1, _palaceSettings.PalaceTopRightLimit.y);

        for (int y = lowY; y <= highY; ++y) {
            for (int x = lowX; x <= highX; ++x) {
                if (ignore != null && ignore.x == x && ignore.y == y) {
                    continue;
                }

                if (x == pos.x && y == pos.y) {
                    continue;
                }

                if (x != pos.x && y != pos.y) { //diagonal neighbours
                    continue;
                }

                if (busyCells.Contains(new IVector2(x, y))) {
                    return true;
                }
            }
        }

        return false;
    }

    public bool CanMoveRoom(RoomBehaviour room) {
        // A room without a ResourceId is movable; otherwise the prototype's RoomType decides, and
        // throne, storage and worker rooms stay fixed.
        var id = room.ResourceId;
        
        if (id == null) {
            return true;
        }

        var proto = UniformItemDatabase.GetRoomById(id);
        if (proto.RoomType == RoomType.Throne ||
            proto.RoomType == RoomType.Storage ||
            proto.RoomType == RoomType.Workers) {
            return false;
        }

        return true;
    }
    
    RoomButton PlaceButton(GameObject prefab, IVector2 pos, UnityEngine.Events.UnityAction<RoomButton, IVector2> act) {
        // Spawns the prefab as a child of the editor at the cell's world position, binds the click
        // callback to the cell and registers the button. The RoomButton is returned so callers can
        // chain SetType and similar calls.
        Vector3 correctPos = PalaceBehaviour.CellToPosition(pos);

        GameObject newButton = Instantiate(prefab, correctPos, Quaternion.identity, transform);
        RoomButton clickBehaviour = newButton.GetComponent<RoomButton>();
        clickBehaviour.Setup(pos, act);
        buttons.Add(pos, newButton);

        return clickBehaviour;
    }

    /// <summary>
    /// Overridden in subclasses; the network override sends the purchase and calls AddSingleRoom
    /// with the reply.
    /// </summary>
    protected virtual void BuyRoomAt(IVector2 pos) {
        Debug.LogError("Not Implemented");
    }

    protected virtual void MoveRoomTo(string room, IVector2 to) {
        Debug.LogError("Not Implemented");
    }

    protected void AddSingleRoom(RoomData room, long expDiff) {
        // Shows the experience gain at the room's world position, marks its cells busy and then
        // places the visual. AddRoomToCaches throws if a cell is already busy, in which case
        // PlaceRoom and LayoutChanged are never reached. A forced placement ends the edit session
        // here because the forced room is now placed.
        Vector3 pos = PalaceBehaviour.CellToPosition(room.position);
        ValuablesEvents.VisExp.Call(new ExpGained(pos, expDiff, SourceCamtype.World));
        AddRoomToCaches(room);
        PalaceBehaviour.Instance.PlaceRoom(room);

        ExEvent.PalaceEditorEvents.LayoutChanged.Call();

        if (isEditingPalace && IsForcedToPlaceRoom()) {
            StopEdit(true);
        }
    }

    protected void MoveSingleRoom(RoomData oldData, RoomData newData) {
        // The old cells are released before the new ones are claimed, so a move that overlaps the
        // room's own old cells still passes CanPlace.
        RemoveRoomFromCaches(oldData);
        AddRoomToCaches(newData);
        PalaceBehaviour.Instance.MoveRoom(oldData, newData);
        
        ExEvent.PalaceEditorEvents.RoomMoved.Call(oldData, newData);
        ExEvent.PalaceEditorEvents.LayoutChanged.Call();

        StopEdit();
    }

    protected void ClearCaches() {
        busyCells.Clear();
    }

    protected void RefreshDataAndBuildPalace() {
        // Rebuilds the cell map from scratch from Palace.GetAllRooms before placing any visuals.
        ClearCaches();
        PalaceBehaviour.Instance.Clear();

        var rooms = Palace.GetAllRooms();
        foreach (var room in rooms) {
            AddRoomToCaches(room);
        }

        BuildPalace();
    }

    /// <summary>
    /// Only places visuals; the caller must fill busyCells first. Unique rooms go in a first pass
    /// and the rest in a second, so every unique room is placed before any ordinary one.
    /// </summary>
    protected void BuildPalace() {
        //first unique rooms
        foreach (var room in Palace.GetAllRooms()) {
            if (room.IsUnique) {
                PalaceBehaviour.Instance.PlaceRoom(room);
            }
        }
        
        //then the other rooms
        foreach (var room in Palace.GetAllRooms()) {
            if (!room.IsUnique) {
                PalaceBehaviour.Instance.PlaceRoom(room);
            }
        }
        
        ExEvent.PalaceEditorEvents.PalaceBuilded.Call();
    }

    protected void RemoveRoomFromCaches(RoomData data) {
        List<IVector2> cells = PalaceUtils.GetCellsOfRoom(data.IsUnique, data.resourceId, data.position);
        foreach (var cell in cells) {
            busyCells.Remove(cell);
        }
    }

    protected void AddRoomToCaches(RoomData data) {
        List<IVector2> cells = PalaceUtils.GetCellsOfRoom(data.IsUnique, data.resourceId, data.position);
        // All cells are checked before any is added, so a failed placement leaves busyCells
        // unchanged.
        if (!CanPlace(cells)) {
            throw new System.Exception($"Placement Error, some cells are busy: {data.position}");
        }

        foreach (var cell in cells) {
            busyCells.Add(cell, data);
        }
    }

    bool CanPlace(IEnumerable<IVector2> cells) {
        foreach (var cell in cells) {
            if (busyCells.Contains(cell)) {
                return false;
            }
        }

        return true;
    }
}
