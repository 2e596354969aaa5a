/*
 * Builds and maintains the palace scene: it instantiates room prefabs on a grid of cells, keeps a
 * cell-to-room lookup, converts between cells and world positions, and spawns visitors and special
 * characters. After a build or layout-change event it regenerates the surrounding structure from
 * pooled sprites. That structure is fills, partitions, entrances, top roof, columns, side
 * decorations and decals, all laid out from per-block bounds computed over the placed rooms.
 * Random choices for entrances, decorations and decals are saved per cell in
 * PalaceDecorationTable, so later rebuilds reuse them. Visitors are only spawned once the first
 * build event has set isLoaded.
 */
using DG.Tweening;
using ExEvent;
using LastHero;
using LastHero.Network.Data;
using Network.Data;
using SQL;
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Scene singleton; its static cell/position helpers read the settings and transform of Instance,
/// so they need a live instance.
/// </summary>
public class PalaceBehaviour : Singleton<PalaceBehaviour>
{
    /// <summary>
    /// all rooms with specified position container
    /// </summary>
    public Transform RoomsRoot;
    /// <summary>
    /// all visitors and special characters container
    /// </summary>
    public Transform CharactersRoot;

    /// <summary>
    /// setup palace constructor settings (local or source)
    /// </summary>
    public PalaceSettingsItem PalaceSettings;

    /// <summary>
    /// visitors prefabs
    /// </summary>
    [SerializeField] private GameObject[] _visitorPrefabs;

    /// <summary>
    /// special characters prefabs
    /// just objects on stage, without any control logic
    /// </summary>
    [SerializeField] private List<GameObject> _specialCharacters;

    /// <summary>
    /// Uses the first visitor prefab; this index is also part of the round-robin in CreateVisitor.
    /// </summary>
    public GameObject WorkerPrefab { get { return _visitorPrefabs[0]; } }

    /// <summary>
    /// False until the first PalaceBuilded event, and again after Clear; while false, appearing
    /// visitors are ignored.
    /// </summary>
    private bool isLoaded;

    /// <summary>
    /// random index for custom visitor images
    /// </summary>
    private int _visitorRandom;

    /// <summary>
    /// dictionary of rooms by cell positions
    /// one room can be added two or more times
    /// for example (unique rooms)
    /// </summary>
    private readonly Dictionary<IVector2, RoomBehaviour> _roomsDict = new Dictionary<IVector2, RoomBehaviour>();

    /// <summary>
    /// list of rooms ready to find them quickly
    /// </summary>
    private readonly List<RoomBehaviour> _roomsList = new List<RoomBehaviour>();

    private void Start()
    {
        // Visitors that appear before the palace is built are dropped here; Builded spawns every
        // active visitor in one pass instead.
        Visitors.OnVisitorAppeared.AddListener(this, (v) =>
        {
            if (!isLoaded) return;
            CreateVisitor(v);
        });
    }

    /// <summary>
    /// immediately clears all rooms data
    /// </summary>
    public void Clear()
    {
        // Reset so the next PalaceBuilded event spawns the active visitors again.
        isLoaded = false;
        // Returns every pooled structural sprite before the rooms they were laid out around are
        // destroyed.
        ClearConstructor();

        foreach (var roomBehaviour in _roomsList)
            Destroy(roomBehaviour.gameObject);
        _roomsDict.Clear();
        _roomsList.Clear();

        // Destroy is deferred to the end of the frame, so childCount stays stable while this loop
        // runs.
        for (var i = 0; i < CharactersRoot.childCount; i++)
            Destroy(CharactersRoot.GetChild(i).gameObject);
    }

    public void MoveRoom(RoomData oldData, RoomData newData)
    {
        // The lookup uses the old anchor cell, so oldData must match a room that is currently
        // stored.
        var room = _roomsDict[oldData.position];
        // All old cells are removed before the new ones are added. A room that moves onto some of
        // its own former cells would otherwise make Dictionary.Add throw on a duplicate key.
        var cells = PalaceUtils.GetCellsOfRoom(oldData.IsUnique, oldData.resourceId, oldData.position);
        foreach (var cell in cells)
            _roomsDict.Remove(cell);

        var position = CellToPosition(newData.position);
        room.UpdatePosition(position);

        // Any new cell held by another room makes Add throw, so callers must check that the target
        // cells are free.
        cells = PalaceUtils.GetCellsOfRoom(newData.IsUnique, newData.resourceId, newData.position);
        foreach (var cell in cells)
            _roomsDict.Add(cell, room);
    }

    /// <summary>
    /// place specified data to scene
    /// and store
    /// </summary>
    public void PlaceRoom(RoomData data)
    {
        GameObject prefab;
        UniqueRoomItem item = null;
        var cell = data.position;

        // Unique rooms get their own prefab and item data; every other room uses the single prefab
        // registered for RoomType.Simple.
        if (data.IsUnique)
        {
            item = UniformItemDatabase.GetRoomById(data.resourceId);
            prefab = item.Prefab;
        }
        else
        {
            prefab = UniformItemDatabase.GetRoomByType(RoomType.Simple).Prefab;
        }

        var position = CellToPosition(cell);
        var roomObject = Instantiate(prefab, position, Quaternion.identity, RoomsRoot);
        var room = roomObject.GetComponent<RoomBehaviour>();
        room.Setup(data);

        // Cells come from the room after Setup, so the dictionary keys follow the values the room
        // itself reports.
        var cells = PalaceUtils.GetCellsOfRoom(room.IsUnique, room.ResourceId, room.Cell);
        if (data.IsUnique)
        {
            var uniqueRoom = roomObject.GetComponent<UniqueRoomBehaviour>();
            // The unique item is only passed on when the prefab carries a UniqueRoomBehaviour
            // component.
            if (uniqueRoom != null) uniqueRoom.Setup(item);
        }

        _roomsList.Add(room);
        // Each cell of a multi-cell room maps to the same RoomBehaviour. Add throws if a cell is
        // already taken, so overlapping placements fail here.
        foreach (var c in cells)
            _roomsDict.Add(c, room);
    }

    /// <summary>
    /// return room behaviour class by world point
    /// null if no rooms
    /// </summary>
    public RoomBehaviour FindRoomByWorldCoordinates(Vector3 eWorld)
    {
        // Linear scan in placement order; the first room whose area contains the point wins.
        foreach (var roomBehaviour in _roomsList)
        {
            if (roomBehaviour.IsPointInRoom(eWorld))
                return roomBehaviour;
        }
        return null;
    }

    /// <summary>
    /// returns world position to cell position 
    /// z should be 0, cause we work in palace own space
    /// </summary>
    public static IVector2 PositionToCell(Vector3 position)
    {
        // Inverse of CellToPosition(int, int). Example with PalaceBlockHeight 3, RoomSizeOuter.y 2
        // and PartitionHeight 0.5: one block is 6.5 units tall. Local y 7 gives block 1, y2 = 6.5
        // and cellY = round(3.25) = 3. CellToPosition(0, 3) returns y 6.5.
        var settings = Instance.PalaceSettings;
        var local = Instance.transform.InverseTransformPoint(position);
        var x = local.x;
        var y = local.y;

        var blockTotalHeight = settings.PalaceBlockHeight * settings.RoomSizeOuter.y + settings.PartitionHeight;
        // Floor of the height ratio gives the block the point lies in, so the partitions below it
        // can be subtracted.
        var palaceBlockNumber = Mathf.FloorToInt(y / blockTotalHeight);

        var cellX = Mathf.RoundToInt(x / settings.RoomSizeOuter.x);
        // Points below the palace origin give a negative block number; Max clamps it so no
        // partition height is added back.
        var y2 = y - settings.PartitionHeight * Mathf.Max(0, palaceBlockNumber);
        var cellY = Mathf.RoundToInt(y2 / settings.RoomSizeOuter.y);

        return new IVector2(cellX, cellY);
    }

    public static Vector3 CellToPosition(IVector2 position)
    {
        return CellToPosition(position.x, position.y);
    }

    public static Vector3 CellToPosition(int x, int y)
    {
        var settings = Instance.PalaceSettings;

        // Integer division puts rows 0 to PalaceBlockHeight-1 in block 0, the next
        // PalaceBlockHeight rows in block 1, and so on. Each block is lifted by one
        // PartitionHeight per block below it.
        var palaceBlockNumber = y / settings.PalaceBlockHeight;
        var partitionHeightOffset = palaceBlockNumber * Instance.PalaceSettings.PartitionHeight;
        return Instance.transform.TransformPoint(new Vector3(settings.RoomSizeOuter.x * x, settings.RoomSizeOuter.y * y + partitionHeightOffset));
    }

    /// <summary>
    /// Takes the block explicitly instead of deriving it from the row, so fractional cell
    /// coordinates such as half-cell edges get the partition offset of the block they belong to.
    /// </summary>
    public static Vector3 CellToPosition(int blockId, Vector2 position, bool allowNegativeBlocks = false, bool addPartitionSize = false)
    {
        var settings = Instance.PalaceSettings;
        // Negative block ids are clamped to 0 unless allowed, so no negative partition offset is
        // applied.
        if (!allowNegativeBlocks && blockId < 0) blockId = 0;
        // addPartitionSize adds one more partition height, which lifts an element over the
        // partition that sits on top of the block.
        var partitionHeightOffset = blockId * settings.PartitionHeight + (addPartitionSize ? settings.PartitionHeight : 0);
        return Instance.transform.TransformPoint(new Vector3(settings.RoomSizeOuter.x * position.x, settings.RoomSizeOuter.y * position.y + partitionHeightOffset));
    }

    public RoomBehaviour FindClosestEditableRoom(Vector3 transformPosition)
    {
        RoomBehaviour closest = null;
        // Starting bound: rooms 1000 or more world units away are never returned, and null comes
        // back if nothing is closer.
        float closestDistance = 1000.0f;
        foreach (var room in _roomsList)
        {
            // Unique rooms are skipped, so only simple rooms can be the result.
            if (room.IsUnique) continue;
            var distance = Vector3.Distance(room.transform.position, transformPosition);
            if (distance < closestDistance)
            {
                closestDistance = distance;
                closest = room;
            }
        }
        return closest;
    }

    /// <summary>
    /// return room by given cell or null
    /// for unique rooms can return different cell behaviours, but linked to single object
    /// </summary>
    public RoomBehaviour GetRoomBehaviour(int x, int y)
    {
        return GetRoomBehaviour(new IVector2(x, y));
    }

    /// <summary>
    /// return room by given cell or null
    /// for unique rooms can return different cell behaviours, but linked to single object
    /// </summary>
    public RoomBehaviour GetRoomBehaviour(IVector2 cell)
    {
        // The static object.Equals handles a null cell without calling into IVector2, which
        // returns null instead of hitting the dictionary.
        if (Equals(cell, null)) return null;
        return _roomsDict.ContainsKey(cell) ? _roomsDict[cell] : null;
    }

    /// <summary>
    /// most rooms have doors on each side
    /// this method checks all sides for doors
    /// </summary>
    public List<DoorBehaviour> GetRoomDoors(IVector2 roomCell)
    {
        // The indexer throws if no room covers roomCell, so callers must pass an occupied cell.
        var room = _roomsDict[roomCell];
        return room.GetAllDoors();
    }

    /// <summary>
    /// get center point plus up and down from 0 room
    /// </summary>
    public Vector3 GetCenterPoint()
    {
        // palaceHeight is the highest room row found by the last RefreshMeta, so this is only
        // meaningful after a build.
        var firstRoomPosition = CellToPosition(0, 0);
        var lastRoomPosition = CellToPosition(0, palaceHeight);
        // Midpoint between the bottom-row and top-row centers of column 0, partition offsets
        // included.
        return new Vector3(firstRoomPosition.x, (lastRoomPosition.y + firstRoomPosition.y) / 2, firstRoomPosition.z);
    }

    #region visitors

    private void RefreshVisitors(List<VisitorData> visitors)
    {
        foreach (VisitorData v in visitors)
            CreateVisitor(v);
    }

    private void CreateVisitor(VisitorData visitor)
    {
        if (visitor == null) return;
        // Spawned far off screen at (-100, -100); positioning is left to the VisitorBehaviour.
        var go = Instantiate(_visitorPrefabs[_visitorRandom], new Vector3(-100, -100, 0), Quaternion.identity, CharactersRoot);
        var vb = go.GetComponent<Characters.VisitorBehaviour>();
        vb.SetVisitor(visitor);
        // Round-robin over prefabs: with 3 prefabs, successive visitors use indices 0, 1, 2, 0 and
        // so on.
        _visitorRandom = (_visitorRandom + 1) % _visitorPrefabs.Length;
    }

    #endregion

    private void PlaceSpecialCharacters()
    {
        foreach (var specialCharacter in _specialCharacters)
        {
            // Special characters are spawned off screen each time this runs, with no control
            // attached beyond their own prefab components.
            Instantiate(specialCharacter, new Vector3(-100, -100, 0), Quaternion.identity, CharactersRoot);
        }
    }

    #region exevent

    [ExEventHandler(typeof(PalaceEditorEvents.PalaceBuilded))]
    private void Builded(BaseEvent e)
    {
        // Rebuilds the structure first, so blocks and palaceHeight are current before characters
        // are added.
        RecalculatePalaceConstructor();
        PlaceSpecialCharacters();
        //only once
        if (!isLoaded) RefreshVisitors(Visitors.GetAllActive());
        // Set after the check so that active visitors are spawned only on the first build
        // following a load or Clear.
        isLoaded = true;
    }

    [ExEventHandler(typeof(PalaceEditorEvents.LayoutChanged))]
    private void LayoutChanged(BaseEvent e)
    {
        RecalculatePalaceConstructor();
    }

    [ExEventHandler(typeof(WorldTouchEvents.ClickDetected))]
    private void OnSingleClick(WorldTouchEvents.ClickDetected e)
    {
        var room = PalaceBehaviour.Instance.FindRoomByWorldCoordinates(e.World);
        if(room != null)
        {
            // Collectables are gathered before the click is broadcast, so listeners see the room
            // after collection.
            room.CollectCollectables();
            PalaceEvents.OnRoomSingleClicked.Call(room);
        }
    }

    [ExEventHandler(typeof(WorldTouchEvents.DoubleClickDetected))]
    private void OnDoubleClick(WorldTouchEvents.DoubleClickDetected e)
    {
        var room = PalaceBehaviour.Instance.FindRoomByWorldCoordinates(e.World);
        if (room != null)
        {
            PalaceEvents.OnRoomDoubleClicked.Call(room);
        }
    }

    /// <summary>
    /// Starts as far, so an initial zoom event that is also far changes nothing.
    /// </summary>
    bool _lastZoomStateIsFar = true;

    [ExEventHandler(typeof(CameraEvents.OnZoomChanged))]
    private void OnZoom(CameraEvents.OnZoomChanged e)
    {
        // Acts only when the zoom state changes: far shows collectable icons on every room, near
        // hides them.
        if (e.IsFar != _lastZoomStateIsFar)
        {
            _lastZoomStateIsFar = e.IsFar;

            foreach (var room in _roomsList)
            {
                if (_lastZoomStateIsFar)
                    room.RefreshCollectablesIcons(true);
                else room.HideCollectablesIcons(true);
            }
        }
    }
    #endregion

    #region palace constructor

    /// <summary>
    /// Per-block bounds, keyed 0 to N-1 with no gaps; the Place methods depend on that contiguity
    /// when they loop by count.
    /// </summary>
    private Dictionary<int, BlockMetaInfo> blocks = new Dictionary<int, BlockMetaInfo>();
    /// <summary>
    /// Pooled part objects grouped by part type, so ClearConstructor can hand each back to its
    /// pool.
    /// </summary>
    private Dictionary<PalacePartType, List<GameObject>> palaceParts = new Dictionary<PalacePartType, List<GameObject>>();
    private Dictionary<PalaceDecorationType, List<GameObject>> palaceDecor = new Dictionary<PalaceDecorationType, List<GameObject>>();
    private List<GameObject> palaceDecals = new List<GameObject>();
    public PalacePartsDatabase PalaceParts;
    public PalaceDecorationsDatabase PalaceDecor;
    public PalaceDecalsDatabase PalaceDecal;
    public Transform PartsRoot;
    public Transform DecorationsRoot;
    public SpriteRenderer PalaceBase;
    /// <summary>
    /// Row of the highest room, set by RefreshMeta and used to find the top block.
    /// </summary>
    private int palaceHeight;
    /// <summary>
    /// Outer-to-inner room size ratios, used to scale decorations, roof and columns to the spacing
    /// between rooms.
    /// </summary>
    private float decorScaleX;
    private float decorScaleY;

    /// <summary>
    /// get meta for block or null
    /// </summary>
    public BlockMetaInfo GetMeta(int blockId)
    {
        return blocks.ContainsKey(blockId) ? blocks[blockId] : null;
    }

    private void ClearConstructor()
    {
        // Everything spawned by the Cache methods is returned to its own pool, then the tracking
        // collections are emptied.
        foreach (var list in palaceParts.Values)
        {
            foreach (var obj in list)
            {
                Pooler.Return(PoolType.PalacePart, obj);
            }
        }
        foreach (var list in palaceDecor.Values)
        {
            foreach (var obj in list)
            {
                Pooler.Return(PoolType.PalaceDecoration, obj);
            }
        }
        foreach (var obj in palaceDecals)
        {
            Pooler.Return(PoolType.PalaceDecal, obj);
        }
        palaceParts.Clear();
        palaceDecor.Clear();
        palaceDecals.Clear();
    }

    private void RecalculatePalaceConstructor()
    {
        // Scales are computed before any placement, since the roof, column and decoration steps
        // read them.
        decorScaleX = PalaceSettings.RoomSizeOuter.x / PalaceSettings.RoomSize.x;
        decorScaleY = PalaceSettings.RoomSizeOuter.y / PalaceSettings.RoomSize.y;
        ClearConstructor();

        // Meta must come first because every placement step below reads blocks and palaceHeight.
        // Later steps also draw on the saved decoration table that earlier steps filled.
        RefreshMeta();
        PlaceSolidFills();
        PlaceVerticalFills();
        PlaceBlocksPartitionRoofs();
        PlaceEntraces();
        PlaceTopRoof();
        PlaceDecorations();
        PlaceDecals();
    }

    private void PlaceSolidFills()
    {
        var blockCount = blocks.Count;
        for (int id = 0; id < blockCount; id++)
        {
            // Blocks are read by index 0 to Count-1, which relies on RefreshMeta creating
            // contiguous keys.
            var info = blocks[id];
            var center = CellToPosition(id, info.GetCenterCell());
            // The fill covers the block's full world rectangle, side walls included.
            var scale = info.worldTopRight - info.worldBottomLeft;
            scale.z = 1;
            // The ground block is 0.1 taller, and its center drops by half of that. The top edge
            // stays put while the bottom extends 0.1 downward.
            if (id == 0)
            {
                scale.y += 0.1f;
                center.y -= 0.05f;
            }
            CachePart(PalaceParts.GetPart(PalacePartType.SolidFill), center, scale);
        }
    }
    

    private void PlaceVerticalFills()
    {
        var blockCount = blocks.Count;
        // The strip width equals the gap between neighboring rooms (outer minus inner width). Its
        // height is 2% over the room height so strips overlap slightly.
        var scaleOffset = PalaceSettings.RoomSizeOuter.x - PalaceSettings.RoomSize.x;
        var scaleHeight = PalaceSettings.RoomSize.y * 1.02f;
        var scale = new Vector3(scaleOffset, scaleHeight, 1);
        for (int id = 0; id < blockCount; id++)
        {
            var info = blocks[id];
            for (int x = info.minX; x < info.maxX; x++)
                for (int y = info.minY; y <= info.maxY; y++)
                {
                    // x + 0.5 is the boundary between column x and x + 1.
                    var pos = CellToPosition(id, new Vector2(0.5f + x, y));
                    // No strip where both neighbors are the same room, as inside a multi-cell
                    // unique room, or where both cells are empty, since null equals null.
                    if (GetRoomBehaviour(new IVector2(x, y)) == GetRoomBehaviour(new IVector2(x + 1, y)))
                        continue;

                    CachePart(PalaceParts.GetPart(PalacePartType.VerticalFill), pos, scale);
                }
        }
    }

    private void PlaceBlocksPartitionRoofs()
    {
        var blockCount = blocks.Count;
        for (int id = 0; id < blockCount; id++)
        {
            var info = blocks[id];
            // The top block is skipped when narrower than 4 columns.
            if (id == blockCount - 1 && info.width < 4)
                continue;

            var roof = CalcRoofWidth(id);
            // Both ends are taken at the top row of this block, shifted half a room up to the
            // ceiling line.
            var fromPointL = CellToPosition(roof[0]) + new Vector3(0, PalaceSettings.RoomSizeOuter.y / 2);
            var fromPointR = CellToPosition(roof[1]) + new Vector3(0, PalaceSettings.RoomSizeOuter.y / 2);
            // Each end is pushed out by half a room plus the side wall, so the partition reaches
            // the outer edge of the walls.
            var from = fromPointL + new Vector3(-PalaceSettings.RoomSizeOuter.x / 2 - info.sideWallsWidth, 0);
            var to = fromPointR + new Vector3(PalaceSettings.RoomSizeOuter.x / 2 + info.sideWallsWidth, 0);

            var partition = CachePart(PalaceParts.GetPart(PalacePartType.PartitionSliced), (from + to) / 2);
            // Tiled adaptive drawing stretches the sprite to any width. The width is the span plus
            // one inner room width, and the height comes from the sprite.
            partition.drawMode = SpriteDrawMode.Tiled;
            partition.tileMode = SpriteTileMode.Adaptive;
            partition.adaptiveModeThreshold = 0.5f;
            partition.size = new Vector2((to - from).x + PalaceSettings.RoomSize.x, partition.sprite.GetWorldSize().y);
            // Size is set through the tiled renderer, so the scale is reset to one to avoid
            // stretching it twice.
            partition.transform.localScale = Vector3.one;
        }
    }

    private IVector2[] CalcRoofWidth(int blockId)
    {
        var info = blocks[blockId];
        // The top block has no block above it, so its roof spans only its own width. Otherwise the
        // span covers the wider of this block and the next.
        if (!blocks.ContainsKey(blockId + 1))
            return new[] { new IVector2(info.minX, info.maxY), new IVector2(info.maxX, info.maxY) };
        var info2 = blocks[blockId + 1];
        return new[]
        {
            new IVector2(Mathf.Min(info.minX, info2.minX), info.maxY),
            new IVector2(Mathf.Max(info.maxX, info2.maxX), info.maxY)
        };
    }

    private void PlaceEntraces()
    {
        var meta = blocks[0];
        // The base sprite spans the ground block's world width plus 1.1 and sits at the block's
        // bottom center.
        PalaceBase.size = new Vector2(meta.worldTopRight.x - meta.worldBottomLeft.x + 1.1f, PalaceBase.size.y);
        PalaceBase.transform.position = CellToPosition(0, blocks[0].GetBottomCenterPoint());

        var entraceOffset = new Vector3(0.24f, 0, 0);
        // Entrances sit at the ground block's bottom corners, pushed 0.24 outward on each side.
        var leftPos = blocks[0].worldBottomLeft - entraceOffset;
        var rightPos = new Vector3(blocks[0].worldTopRight.x, blocks[0].worldBottomLeft.y, 1) + entraceOffset;

        // Entrance choices are stored in the decoration table at row 0, two columns outside the
        // ground block. If there is no record, or the stored id does not resolve to a part, the
        // default entrance part is used.
        var leftSaved = PalaceDecorationTable.Get(meta.minX - 2, 0);
        var leftEntrace = (leftSaved == null ? null : PalaceParts.Get(leftSaved.ResourceId))
                          ?? PalaceParts.GetPart(PalacePartType.Entrace);
        var rightSaved = PalaceDecorationTable.Get(meta.maxX + 2, 0);
        var rightEntrace = (rightSaved == null ? null : PalaceParts.Get(rightSaved.ResourceId))
                           ?? PalaceParts.GetPart(PalacePartType.Entrace);

        // The right entrance reuses the same sprite mirrored.
        CachePart(leftEntrace, leftPos).flipX = false;
        CachePart(rightEntrace, rightPos).flipX = true;

        // The chosen ids are written back each time, so later builds with the same ground-block
        // width pick the same entrances.
        PalaceDecorationTable.CreateAndSave(leftEntrace.ResourceId, meta.minX - 2, 0);
        PalaceDecorationTable.CreateAndSave(rightEntrace.ResourceId, meta.maxX + 2, 0);
    }

    
    private void PlaceTopRoof()
    {
        // The roof scale follows the horizontal room ratio, 10% larger.
        var scale = new Vector3(decorScaleX, decorScaleX, 1) * 1.1f;
       
        var blockId = palaceHeight / PalaceSettings.PalaceBlockHeight;
        var block = blocks[blockId];
        // Tops wider than 3 columns have a partition drawn over them (see
        // PlaceBlocksPartitionRoofs), so the roof is raised by one partition height.
        var addPartition = block.width > 3;
       
        var pos = CellToPosition(blockId, block.GetTopCenterPoint(), false, addPartition);

        //if block falls nearly to min or max width then place roof by side
        var columnsOffset = 0;
        if (block.width < 3)
        {
            // For each side, x is how far a lower block sticks out past the top block and y is how
            // much lower its top row is. A side stops updating once a lower block sticks out by 2
            // or more.
            IVector2 heightsLeft = new IVector2();
            IVector2 heightsRight = new IVector2();
            for (int lowerBlockId = blockId - 1; lowerBlockId >= 0; lowerBlockId--)
            {
                var lower = blocks[lowerBlockId];
                if (heightsLeft.x < 2) heightsLeft = new IVector2(block.minX - lower.minX, block.maxY - lower.maxY);
                if (heightsRight.x < 2) heightsRight = new IVector2(lower.maxX - block.maxX, block.maxY - lower.maxY);

                // Each block crossed beyond the one directly below adds one extra column, covering
                // the partition gaps.
                if (lowerBlockId < blockId - 1)
                    columnsOffset++;
            }
            heightsLeft.y += columnsOffset;
            heightsRight.y += columnsOffset;

            Debug.Log("left: " + heightsLeft.y + " right: " + heightsRight.y);


            // Example for width 2: top block minX 0, maxX 1, maxY 5; the only lower block has minX
            // -2, maxX 1, maxY 2. Left is (2, 3) and right is (0, 3). Right has no overhang, so
            // the roof shifts half a room left and 3 columns go down from cell (-1, 5).
            if (block.width == 2)
            {
                if (heightsLeft.y < heightsRight.y || heightsRight.x == 0)
                {
                    pos.x -= 0.5f * PalaceSettings.RoomSizeOuter.x;
                    PlaceColonadeDownwards(block.minX - 1, block.maxY, heightsLeft.y, -0.3f);
                }
                else
                {
                    pos.x += 0.5f * PalaceSettings.RoomSizeOuter.x;
                    PlaceColonadeDownwards(block.maxX + 1, block.maxY, heightsRight.y, 0.3f);
                }
            }
            else if (block.width == 1)
            {
                // When both sides stick out by exactly one column, the roof stays centered and
                // columns go on both sides. Otherwise it shifts a whole room toward the side with
                // the larger overhang.
                if (heightsLeft.x == heightsRight.x && heightsLeft.x == 1)
                {
                    PlaceColonadeDownwards(block.minX - 1, block.maxY, heightsLeft.y, -0.3f);
                    PlaceColonadeDownwards(block.maxX + 1, block.maxY, heightsRight.y, 0.3f);
                }
                else if (heightsLeft.x > heightsRight.x)
                {
                    pos.x -= 1f * PalaceSettings.RoomSizeOuter.x;
                    PlaceColonadeDownwards(block.minX - 2, block.maxY, heightsLeft.y, -0.3f);
                }
                else
                {
                    pos.x += 1f * PalaceSettings.RoomSizeOuter.x;
                    PlaceColonadeDownwards(block.maxX + 2, block.maxY, heightsRight.y, 0.3f);
                }
            }
        }

        var roof = CachePart(PalaceParts.GetPart(PalacePartType.Roof), pos);
        roof.transform.localScale = scale;
    }

    private void PlaceColonadeDownwards(int xCell, int yCell, int height, float xOffset)
    {
        var scale = new Vector3(decorScaleY, decorScaleY, 1) * 0.5f;
        // One column per row going down from yCell. A height of zero or less places nothing.
        for (int i = 0; i < height; i++)
        {
            // Every column uses the top block's partition offset, whatever row it stands in.
            var blockId = palaceHeight / PalaceSettings.PalaceBlockHeight;
            var pos = CellToPosition(blockId, new Vector2(xCell + xOffset, yCell - i));
            var part = CachePart(PalaceParts.GetPart(PalacePartType.Column), pos);
            part.transform.localScale = scale;
        }
    }
    
    #region decor

    private void PlaceDecorations()
    {
        for (var id = 0; id < blocks.Count; id++)
        {
            var meta = blocks[id];
            var left = meta.worldBottomLeft.x;
            var right = meta.worldTopRight.x;
            // Decorations line the block's left and right world edges, mirrored on the right.
            FillBlockSideWithDecorations(meta, left, true);
            FillBlockSideWithDecorations(meta, right, false);
        }
    }
    
    private void FillBlockSideWithDecorations(BlockMetaInfo meta, float worldSidePosition, bool leftSide)
    {
        var skip = false;
        var scale = new Vector3(decorScaleY, decorScaleY, 1);
        // Decorations belong to the column just outside the block, one column inside the entrance
        // cells.
        var xCell = leftSide ? meta.minX - 1 : meta.maxX + 1;

        for (int yCell = meta.minY; yCell <= meta.maxY; yCell++)
        {
            // The row after a two-cell decoration is left empty because that decoration already
            // covers it.
            if (skip) { skip = false; continue; }
            var have = PalaceDecorationTable.Get(xCell, yCell);
            var res = have == null ? null : PalaceDecor.Get(have.ResourceId);

            var top = yCell == meta.maxY;
            var block0 = meta.blockId == 0;
            // True only above block 0 and at least two rows under the top. A two-cell decoration
            // placed here never reaches into the top row.
            var larger = meta.blockId > 0 && yCell < meta.maxY - 1;

            if (res != null)
            {
                // Three rules can reject a saved decoration: UnderRoof only on the top row, other
                // kinds never on the top row, and TwoCell only where larger holds.
                var upper = res.decorType == PalaceDecorationType.UnderRoof && !top;
                if (upper) res = null;
                else
                {
                    var lower = res.decorType != PalaceDecorationType.UnderRoof && top;
                    if (lower) res = null;
                    else
                    {
                        var tall = res.decorType == PalaceDecorationType.TwoCell && !larger;
                        if (tall) res = null;
                    }
                }
            }

            if (res == null)
            {
                have = null;
                // Non-top rows of the ground block always get a thin one-cell decoration.
                if (block0 && !top)
                {
                    res = PalaceDecor.GetRandomDecor(PalaceDecorationType.OneCellThin);
                }
                else
                {
                    res = PalaceDecor.GetRandomDecor(top, larger);
                }
            }

            // Only the row's height is taken from the cell; x is replaced by the block's wall
            // edge.
            var pos = CellToPosition(new IVector2(0, yCell));
            pos.x = worldSidePosition;

            var part = CacheDecoration(res, pos, DecorationsRoot);
            part.flipX = !leftSide;
            part.transform.localScale = scale;
            if (res.decorType == PalaceDecorationType.TwoCell)
            {
                skip = true;
                // A two-cell decoration is raised half a room so it is centered across this row
                // and the next.
                part.transform.Translate(new Vector3(0, PalaceSettings.RoomSizeOuter.y / 2, 0));
            }
            // Only newly picked decorations are stored; a reused record is left as it is.
            if (have == null)
            {
                PalaceDecorationTable.CreateAndSave(res.ResourceId, xCell, yCell);
            }
        }
    }

    private void PlaceDecals()
    {
        for (var id = 0; id < blocks.Count; id++)
        {
            var meta = blocks[id];
            for (var x = meta.minX; x <= meta.maxX; x++)
            {
                for (var y = meta.minY; y <= meta.maxY; y++)
                {
                    var have = SQL.PalaceDecorationTable.Get(x, y);
                    // Occupied cells get no decal, and any stored decal record there is deleted.
                    if (GetRoomBehaviour(x, y) != null)
                    {
                        if (have != null)
                            SQL.PalaceDecorationTable.Delete(have.Id);
                        continue;
                    }

                    var res = have == null ? null : PalaceDecal.Get(have.ResourceId);
                    var out_of_roof = y != meta.maxY;
                    // A saved under-roof decal is only kept on the top row; elsewhere a new one is
                    // picked.
                    var under_the_roof = res != null && res.DecalType == PalaceDecalType.UnderRoof;
                    if (out_of_roof && under_the_roof)
                        res = null;

                    if (res == null)
                    {
                        have = null;
                        // Random.Range with ints excludes the maximum. Top rows get an under-roof
                        // decal half the time; any other pick is rare with chance 1/3 and common
                        // otherwise.
                        if (y == meta.maxY && Random.Range(0, 2) == 0)
                        {
                            res = PalaceDecal.GetRandomDecal(PalaceDecalType.UnderRoof);
                        }
                        else
                        {
                            res = PalaceDecal.GetRandomDecal(Random.Range(0, 3) == 0 ? PalaceDecalType.Rare : PalaceDecalType.Common);
                        }
                    }

                    Vector3 offset;
                    if (have == null)
                    {
                        offset = Vector3.zero;
                        // Under-roof decals are raised half a room to the ceiling. Others are
                        // jittered by up to a quarter of the room width and a sixth of its height
                        // each way.
                        if (res.DecalType == PalaceDecalType.UnderRoof)
                        {
                            offset.y = PalaceSettings.RoomSizeOuter.y / 2;
                        }
                        else
                        {
                            var halfHeight = PalaceSettings.RoomSize.y / 6;
                            var halfWidth = PalaceSettings.RoomSize.x / 4;
                            offset = new Vector3(Random.Range(-halfWidth, halfWidth), Random.Range(-halfHeight, halfHeight));
                        }
                        // The offset is stored with the record, so a reused decal keeps its exact
                        // position.
                        SQL.PalaceDecorationTable.CreateAndSave(res.ResourceId, x, y, offset);
                    }
                    else
                    {
                        offset = have.GetOffset();
                    }

                    CacheDecal(res, CellToPosition(x, y) + offset);
                }
            }
        }
    }
    #endregion

    #region cache and meta

    private SpriteRenderer CachePart(PalacePartItem prefab, Vector3 worldPosition)
    {
        return CachePart(prefab, worldPosition, Vector3.one);
    }

    private SpriteRenderer CachePart(PalacePartItem resource, Vector3 worldPosition, Vector3 scale)
    {
        // Pooled objects keep settings from their last use, so flip and draw mode are reset here.
        // A partition may have set tiled mode, and an entrance may have flipped it.
        var newObject = Pooler.SpawnWorld(PoolType.PalacePart, worldPosition);
        var part = newObject.GetComponent<SpriteRenderer>();
        part.material = resource.Material;
        part.sprite = resource.Sprite;
        part.color = resource.PartColor;
        part.sortingOrder = DrawOrder.GetOrder(resource.partType);
        part.flipX = false;
        part.drawMode = SpriteDrawMode.Simple;
        newObject.transform.localScale = scale;

        // Every spawned part is tracked by type so ClearConstructor can return it.
        if (!palaceParts.ContainsKey(resource.partType))
            palaceParts.Add(resource.partType, new List<GameObject>());
        palaceParts[resource.partType].Add(newObject);
        return part;
    }

    private SpriteRenderer CacheDecoration(PalaceDecorationItem resource, Vector3 worldPosition, Transform root)
    {
        // Decorations are parented to the given root; the tracking list feeds ClearConstructor.
        var newObject = Pooler.SpawnWorld(PoolType.PalaceDecoration, root, worldPosition);
        var part = newObject.GetComponent<SpriteRenderer>();
        part.sprite = resource.Sprite;
        part.sortingOrder = DrawOrder.GetOrder(resource.decorType);

        if (!palaceDecor.ContainsKey(resource.decorType))
            palaceDecor.Add(resource.decorType, new List<GameObject>());
        palaceDecor[resource.decorType].Add(newObject);
        return part;
    }

    private SpriteRenderer CacheDecal(PalaceDecalItem resource, Vector3 worldPosition)
    {
        // Decals keep their pooled scale, color and sorting order; only the sprite is set.
        var newObject = Pooler.SpawnWorld(PoolType.PalaceDecal, worldPosition);
        var part = newObject.GetComponent<SpriteRenderer>();
        part.sprite = resource.Sprite;
        palaceDecals.Add(newObject);
        return part;
    }

    /// <summary>
    /// calculate palace constructor meta
    /// </summary>
    private void RefreshMeta()
    {
        blocks.Clear();

        palaceHeight = 0;
        IVector2 highest = null;
        // Finds the highest room cell. Strict less-than means that on a tie the room placed first
        // is kept.
        foreach (var room in _roomsList)
        {
            if (highest == null || palaceHeight < room.Cell.y)
            {
                highest = room.Cell;
                palaceHeight = room.Cell.y;
            }
        }

        // With PalaceBlockHeight 3 and palaceHeight 7, blocks 0, 1 and 2 are created.
        var blocksCount = palaceHeight / PalaceSettings.PalaceBlockHeight;
        for (int i = 0; i <= blocksCount; i++)
            blocks.Add(i, new BlockMetaInfo(PalaceSettings, i, highest));

        foreach (var room in _roomsList)
        {
            var pos = room.Cell;
            // A room's block comes from its anchor row, and each of its cells then widens that
            // block. Rows are clamped in Update so they stay inside the block.
            var blockId = pos.y / PalaceSettings.PalaceBlockHeight;
            var cells = PalaceUtils.GetCellsOfRoom(room.IsUnique, room.ResourceId, pos);//case for unique now
            foreach (var cell in cells)
            {
                blocks[blockId].Update(PalaceSettings, cell);
            }
        }
        //force lower blocks update to fill top palace 
        for (int i = blocks.Count - 1; i > 0; i--)
        {
            blocks[i - 1].CorrectWithTopBlock(blocks[i]);
        }

        for (int id = 0; id < blocks.Count; id++)
        {
            var block = blocks[id];
            // Wall width tapers with the block index from the configured maximum toward 0.1.
            block.sideWallsWidth = GetBlockWallWidth(blocks.Count, id, PalaceSettings.SideWallsWidth);
            var bottomLeft = block.GetBottomLeftPoint();
            var topRight = block.GetTopRightPoint();
            // World corners are half a cell outside the edge cells and widened by the side walls.
            block.worldBottomLeft = CellToPosition(id, bottomLeft) - new Vector3(block.sideWallsWidth, 0);
            block.worldTopRight = CellToPosition(id, topRight) + new Vector3(block.sideWallsWidth, 0);
        }
    }

    private static float GetBlockWallWidth(int blockCount, int blockId, float maxWidth)
    {
        // Example with maxWidth 0.6 and 3 blocks: 0.6, then 0.433, then 0.267. With 2 blocks the
        // maximum is halved, giving 0.3 and 0.2. A single block always gets 0.1.
        if (blockCount == 1) return 0.1f;
        if (blockCount == 2) maxWidth /= 2;
        return Mathf.Lerp(maxWidth, 0.1f, blockId / (float)blockCount);
    }
    #endregion

    #endregion

    #region block meta info class

    /// <summary>
    /// Cell bounds and world corners of one horizontal band of PalaceBlockHeight rows.
    /// </summary>
    public class BlockMetaInfo
    {
        public int blockId;
        public int height;
        public int width;

        public int minX, maxX;
        public int maxY, minY;

        public Vector3 worldTopRight;
        public Vector3 worldBottomLeft;

        /// <summary>
        /// custom defined for palace block
        /// </summary>
        public float sideWallsWidth;

        /// <summary>
        /// building block
        /// </summary>
        public BlockMetaInfo(PalaceSettingsItem settings, int id, IVector2 pos)
        {
            blockId = id;
            // Width and height start at 1 and are only recomputed in Update.
            height = 1;
            width = 1;
            minY = blockId * settings.PalaceBlockHeight;
            // maxY starts at the given row clamped into this block's rows, so a block below the
            // highest room starts at its own top row.
            maxY = Mathf.Clamp(pos.y, minY, minY + settings.PalaceBlockHeight - 1);
            minX = maxX = pos.x;
        }

        /// <summary>
        /// place on scene and save update meta block size
        /// </summary>
        public void Update(PalaceSettingsItem settings, IVector2 pos)
        {
            minX = Math.Min(pos.x, minX);
            maxX = Math.Max(pos.x, maxX);
            // Rows outside the block are clamped to its top or bottom row, so a tall unique room
            // cannot stretch the block past its band.
            var forceMaxY = Mathf.Clamp(pos.y, minY, minY + settings.PalaceBlockHeight - 1);
            maxY = Math.Max(maxY, forceMaxY);

            width = maxX - minX + 1;
            height = maxY - minY + 1;
        }

        /// <summary>
        /// update min and max x for bottom block
        /// </summary>
        public void CorrectWithTopBlock(BlockMetaInfo top)
        {
            // Only the x range widens here. Width and height still describe the block's own cells
            // from the last Update.
            minX = Math.Min(top.minX, minX);
            maxX = Math.Max(top.maxX, maxX);
        }

        public Vector2 GetCenterCell()
        {
            // Row indices include the rows of lower blocks; callers add the partition offset
            // through CellToPosition(blockId, ...).
            return new Vector2((minX + maxX) / 2f, (minY + maxY) / 2f);
        }

        public Vector2 GetTopCenterPoint()
        {
            // Half a cell above the top row, the ceiling line where the roof is placed.
            return new Vector2((minX + maxX) / 2f, maxY + 0.5f);
        }

        public Vector2 GetTopLeftRoomPoint()
        {
            return new Vector2(minX / 2f, maxY + 0.5f);
        }

        public Vector2 GetTopRightRoomPoint()
        {
            return new Vector2(maxX / 2f, maxY + 0.5f);
        }

        public Vector2 GetTopRightPoint()
        {
            // Corner half a cell outside the edge cells; RefreshMeta turns it into worldTopRight.
            return new Vector2(maxX + 0.5f, maxY + 0.5f);
        }

        public Vector2 GetBottomLeftPoint()
        {
            // Bottom-left corner half a cell outside; it becomes worldBottomLeft, minus the side
            // wall width.
            return new Vector2(minX - 0.5f, minY - 0.5f);
        }

        public Vector2 GetBottomCenterPoint()
        {
            // Center of the block's floor line, used to place the palace base.
            return new Vector2((minX + maxX) / 2f, minY - 0.5f);
        }
    }
    #endregion
}
