/*
 * Edits the items of one room on a fixed cell grid. StartEdit snapshots the room into an edit
 * request, builds a hidden grid overlay and rebuilds the per-layer occupancy maps. The user then
 * picks an item already in the room (StartEditItemUnderPoint) or one from storage
 * (PlaceItemFromStorage), drags it cell by cell while coloured tiles mark its blocked cells, and
 * accepts, cancels or stores it. Accepting an item with no data buys it over the network first,
 * and waitingForNetworkSync blocks the other item actions while that request is pending.
 * Placements and removals are recorded in editData, which FinishEdit sends with SaveRoom.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LastHero.Network;
using LastHero.Network.Data;
using LastHero.Network.Data.Shop;
using UI.Valuables;
using UI.Windows;
using UnityEngine;
using ExEvent;
using Vectrosity;

/// <summary>
/// Edits one room at a time, held in currentRoom. Call StartEdit before the item methods, because
/// most of them use currentRoom, editData and busyCells without checking for null.
/// </summary>
public class RoomEditor : Singleton<RoomEditor>
{
    public Material GridMaterial;

    public PalaceSettingsItem PalaceSettings;
    /// <summary>
    /// Tile colour for a footprint cell that is blocked or lacks support; GridTileOk is the colour
    /// for a free cell.
    /// </summary>
    public Color GridTileBusy;
    public Color GridTileOk;

    [SerializeField]
    private AudioClip _buyDecorationSound;

    [SerializeField]
    private AudioClip _placeAnyItemSound;

    /// <summary>
    /// Line grid created by DrawGrid and destroyed in FinishEdit. It stays hidden until
    /// ShowGrid(true) is called.
    /// </summary>
    private VectorLine gridObject;

    private bool isEditingRoom;

    /// <summary>
    /// One busy map is kept for each value in this array.
    /// </summary>
    private ItemLayer[] layersCache;

    private RoomBehaviour currentRoom;
    private RoomDecoration currentDecoration;
    /// <summary>
    /// Result of the most recent placement check. OnEndDrag uses it to decide whether the grid
    /// stays visible.
    /// </summary>
    private bool currentItemCanBePlaced;
    /// <summary>
    /// One pooled tile per cell of the current item's footprint, indexed [x, y] from the item's
    /// origin cell.
    /// </summary>
    private SpriteRenderer[,] currentItemColoredGrid;
    /// <summary>
    /// Occupancy per layer, indexed [x, y] in room cells and sized to RoomGridSize.
    /// </summary>
    private readonly Dictionary<ItemLayer, bool[,]> busyCells = new Dictionary<ItemLayer, bool[,]>();
    /// <summary>
    /// Cell the current item held when its edit began. It is null for an item just brought from
    /// storage, so OnEndDrag reports such an item as not moved.
    /// </summary>
    private IVector2 currentItemSavedPosition;

    /// <summary>
    /// True while a drag began inside the current item. It is also set before OnEndDrag(null) is
    /// called, so the stop-drag event still fires.
    /// </summary>
    private bool dragAffectsCurrentItem;
    /// <summary>
    /// The target is the start position plus the summed pointer deltas, so the item follows the
    /// pointer smoothly even though it snaps to cells.
    /// </summary>
    private Vector3 dragStartItemPosition;
    private Vector3 dragAdditivePosition;
    private float cellSize;
    private EditRoomRequestData editData;
    /// <summary>
    /// Set while a purchase request is pending. It blocks AcceptItem, CancelItem and StorageItem,
    /// and is cleared by the success or the failure callback.
    /// </summary>
    private bool waitingForNetworkSync;

    private void Start ()
    {
        layersCache = (ItemLayer[])Enum.GetValues(typeof(ItemLayer));
        // Only values greater than zero are kept, so the zero member and any negative members get
        // no busy map.
        layersCache = layersCache.Where(v => v > 0).ToArray();
    }

    public void StartEdit(RoomBehaviour room)
    {
        // Cleared here so a request left pending by an earlier session cannot lock the editor.
        waitingForNetworkSync = false;
        isEditingRoom = true;
        // cellSize must be set before DrawGrid runs, and RescanBusyMap must finish before any
        // placement check reads busyCells.
        cellSize = PalaceSettings.GetCellSize();
        currentRoom = room;
        ExEvent.RoomEditorEvents.StartEdit.CallAsync(Palace.GetRoom(currentRoom.Cell));
        SavePreviousState();
        DrawGrid();
        RescanBusyMap();
    }

    public void FinishEdit()
    {
        isEditingRoom = false;
        // Must run before currentDecoration is cleared, because FreeCurrentItemGrid returns early
        // when no item is current.
        FreeCurrentItemGrid();
        currentDecoration = null;
        VectorLine.Destroy(ref gridObject);
        gridObject = null;
        // Sends all changes gathered in editData. editData is dropped only on success, and the
        // mood refresh comes after the save.
        NetworkManager.Api.SaveRoom(editData, (data) =>
        {
            editData = null;
            NetworkManager.Api.RefreshMood(null, null, null);
        });
        // Raised as soon as the save starts, without waiting for the server reply.
        ExEvent.RoomEditorEvents.FinishEdit.CallAsync();
    }

    public void AcceptItem()
    {
        if (waitingForNetworkSync)
        {
            return;
        }

        // Data present means the item is already owned and only needs placing. A null Data means a
        // shop item that must be bought first.
        if (currentDecoration.Data != null)
        {
            PlaceCurrentItem();
        }
        else
        {
            waitingForNetworkSync = true;
            var res = currentDecoration.GetResource;


            // Position and experience are captured before the request so the gain can be shown
            // later. For example, 1200 exp before and 1350 after shows 150 at the item's top.
            Vector3 worldDecorationPosition = currentDecoration.WorldTopPosition;
            long prevPlayerExp = Palace.GetPalace().exp;

            if (currentDecoration is WorkbenchBehaviour)
            {
                // Workbenches are bought and placed in one request that carries the room id and
                // position. On success the whole edit session ends. The last callback clears the
                // pending flag on failure so the user can retry.
                NetworkManager.Api.BuyAndPlaceWorkbench(res.ResourceId, currentRoom.Id, currentDecoration.GetPosition, (data)=>
                {
                    waitingForNetworkSync = false;

                    // The id from the server must be set before PlaceCurrentItem, which looks the
                    // item up in storage by Id.
                    currentDecoration.SetId(data.workbench.id);
                    currentRoom.AddWorkbenchInfo((WorkbenchBehaviour) currentDecoration);

                    PlaceCurrentItem();
                    long gainedExp = data.palace.exp - prevPlayerExp;
                    SharedAudio.Play(_buyDecorationSound);

                    ExEvent.ValuablesEvents.VisExp.Call(new UI.Valuables.ExpGained(worldDecorationPosition, gainedExp,
                        UI.Valuables.SourceCamtype.World));

                    FinishEdit();
                }, null, () => waitingForNetworkSync = false);
            }
            else
            {
                // Decorations are bought by resource id and price only. Their placement is then
                // recorded locally and saved with editData when FinishEdit runs.
                NetworkManager.Api.BuyDecoration(res.ResourceId, res.Price, (data) =>
                {
                    waitingForNetworkSync = false;

                    currentDecoration.SetId(data.decoration.id);
                    currentRoom.AddItemInfo(currentDecoration);

                    PlaceCurrentItem();
                    long gainedExp = data.palace.exp - prevPlayerExp;
                    SharedAudio.Play(_buyDecorationSound);

                    ExEvent.ValuablesEvents.VisExp.Call(new UI.Valuables.ExpGained(worldDecorationPosition, gainedExp,
                        UI.Valuables.SourceCamtype.World));
                }, null, () => waitingForNetworkSync = false);
            }
        }
    }

    private void PlaceCurrentItem()
    {
        FreeCurrentItemGrid();

        ExEvent.RoomEditorEvents.DraggableRemovedFromScene.Call();
        // Marks the final footprint as occupied again in the item's layer.
        WriteBusyMap(currentDecoration, true);

        if (currentDecoration is WorkbenchBehaviour)
        {
            // Storage is updated first. The entry is then read back so the edit request holds the
            // new room and position.
            WorkbenchesStorage.Place(currentDecoration.Id, currentRoom.Id, currentDecoration.GetPosition);
            editData.ReplaceWorkbench(WorkbenchesStorage.Get(currentDecoration.Id));
        }
        else
        {
            DecorationsStorage.PlaceItem(currentDecoration.Id, currentRoom.Id, currentDecoration.GetPosition);
            editData.ReplaceItem(DecorationsStorage.Get(currentDecoration.Id));
        }
        SharedAudio.Play(_placeAnyItemSound);
        // Ends the item edit. The accept, cancel and store methods use currentDecoration without a
        // null check.
        currentDecoration = null;
    }

    public void CancelItem()
    {
        if (waitingForNetworkSync)
        {
            return;
        }

        FreeCurrentItemGrid();
        // Puts the item back on the cell recorded when its edit began, then marks that footprint
        // busy again.
        currentRoom.MoveItemToCell(currentDecoration, currentItemSavedPosition);
        WriteBusyMap(currentDecoration, true);
        currentDecoration = null;

        ExEvent.RoomEditorEvents.DraggableRemovedFromScene.Call();
    }

    public void StorageItem()
    {
        if (waitingForNetworkSync)
        {
            return;
        }

        FreeCurrentItemGrid();

        ExEvent.RoomEditorEvents.DraggableRemovedFromScene.Call();

        // A workbench can go to storage only if it has not been bought; a bought one throws. A
        // decoration is always removed from the room, and a bought one is also returned to storage
        // and removed from the request.
        if (currentDecoration is WorkbenchBehaviour)
        {
            if (currentDecoration.IsBought)
            {
                Debug.LogError("Can't remove bought workbench");
                throw new Exception("can't remove bought workbench");
            }
            currentRoom.RemoveWorkbenchAndDestroy((WorkbenchBehaviour) currentDecoration);
        }
        else
        {
            currentRoom.RemoveItemInfoAndDestroy(currentDecoration);
            if (currentDecoration.IsBought)
            {
                DecorationsStorage.StorageItem(currentDecoration.Id);
                editData.RemoveItem(currentDecoration.Data);
            }
        }

        currentDecoration = null;
        // Hides the grid lines, since no item is being edited now.
        ShowGrid(false);
    }

    public bool IsItemUnderPoint(Vector3 eWorld)
    {
        if (currentRoom == null)
        {
            return false;
        }

        var foundItem = currentRoom.GetItemUnderPoint(eWorld);
        return foundItem != null;
    }

    public void StartEditItemUnderPoint(Vector3 eWorld)
    {
        // Only one item can be edited at a time, so the call is ignored while one is active.
        if (currentDecoration != null)
        {
            return;
        }

        var foundItem = currentRoom.GetItemUnderPoint(eWorld);
        if (foundItem == null)
        {
            return;
        }

        // A bought floor item with something standing on it cannot be lifted.
        if (BlockedByDependants(foundItem))
        {
            MessageWindow.Show(TranslationManager.GetTranslation("message.roomeditor.depends"));
            return;
        }

        currentDecoration = foundItem;
        
        currentItemSavedPosition = currentDecoration.GetPosition;
        
        // Clears the item's own footprint so it does not collide with itself while being moved.
        WriteBusyMap(currentDecoration, false);

        MakeCurrentItemGrid();
        // The starting cell counts as valid. OnEndDrag(null) then sends StopDragItem right away,
        // so the item's controls appear without a drag.
        currentItemCanBePlaced = true;
        RedrawPlacementGrid();

        dragAffectsCurrentItem = true;
        OnEndDrag(null);
    }

    public void PlaceItemFromStorage(AbstractRoomItemData item)
    {
        // Ignored outside an edit session. This also covers storage events that arrive when no
        // room is open.
        if (item == null || currentRoom == null || !isEditingRoom)
        {
            return;
        }

        var res = UniformItemDatabase.GetRoomItem(item.resourceId);
        // Colours and wallpapers apply at once and only change the room fields of editData. They
        // never become the current item.
        if (res is ColorItem)
        {
            currentRoom.ChangeColor(res as ColorItem);
            editData.room.color = res.ResourceId;
        }
        else if (res is WallpaperItem)
        {
            currentRoom.ChangeWallpaper(res as WallpaperItem);
            editData.room.wallpaper = res.ResourceId;
        }
        else if (res is BaseRoomPlaceableItem)
        {
            // A null saved position marks the item as new, so OnEndDrag reports it as not moved.
            currentItemSavedPosition = null;
            var targetPosition = FindFreePlace((BaseRoomPlaceableItem) res);
            currentDecoration = currentRoom.CreatePlaceable(item, (BaseRoomPlaceableItem) res, targetPosition);
            MakeCurrentItemGrid();
            dragAffectsCurrentItem = true;
            OnEndDrag(null);
            // If no valid spot was found, the tiles are coloured and the grid is shown so the
            // blocked cells are visible. OnEndDrag has left the tiles in GridTileOk until this
            // point.
            if (!currentItemCanBePlaced)
            {
                RedrawPlacementGrid();
                ShowGrid(true);
            }
        }
        else
        {
            Debug.LogError("Unsupported item type: " + item.GetType());
        }
    }

    public bool CanPlaceWorkbench()
    {
        // Allows at most one workbench per room.
        return isEditingRoom && currentRoom.GetAllWorkbenches().Length == 0;
    }

    private void SavePreviousState()
    {
        var room = Palace.GetRoom(currentRoom.Cell);
        // The request receives the live room and a copy of it.
        editData = new EditRoomRequestData(room, room.Copy());
    }

    /// <summary>
    /// Builds a line list with two points per segment. There are RoomGridSize.x + 1 vertical lines
    /// and RoomGridSize.y + 1 horizontal lines, so a 10×6 grid gives 18 segments and 36 points. The
    /// points are local, and the whole line object is offset by the grid start point.
    /// </summary>
    private void DrawGrid()
    {
        var points = new List<Vector3>();

        var gridStart = PalaceSettings.GetGridStartPoint();

        IVector2 sizeInCells = PalaceSettings.RoomGridSize;
        for (int x = 0; x <= PalaceSettings.RoomGridSize.x; x++)
        {
            points.Add(new Vector3(x*cellSize, 0, 0));
            points.Add(new Vector3(x*cellSize, sizeInCells.y*cellSize, 0));
        }
        for (int y = 0; y <= PalaceSettings.RoomGridSize.y; y++)
        {
            points.Add(new Vector3(0, y * cellSize, 0));
            points.Add(new Vector3(sizeInCells.x * cellSize, y * cellSize, 0));
        }

        VectorLine.SetCamera3D(WorldCamera.Instance.Camera);
        gridObject = new VectorLine("Grid", points, 1f);
        gridObject.Draw3DAuto();
        // Parented to the room and drawn on its frame's sorting layer, so the grid moves with the
        // room. Sorting order 200 draws it above lower orders on that layer.
        gridObject.rectTransform.SetParent(currentRoom.transform);
        gridObject.rectTransform.position = currentRoom.transform.position + gridStart;
        gridObject.layer = currentRoom.LeftFrame.sortingLayerID;

        var meshRend = gridObject.rectTransform.GetComponent<MeshRenderer>();
        meshRend.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        meshRend.receiveShadows = false;
        meshRend.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
        meshRend.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
        meshRend.material = GridMaterial;
        meshRend.sortingLayerID = currentRoom.LeftFrame.sortingLayerID;
        meshRend.sortingOrder = 200;

        // Hidden until a drag starts or a placement turns out invalid.
        gridObject.active = false;
    }

    /// <summary>
    /// Switches the line grid and every tile of the current item together.
    /// </summary>
    private void ShowGrid(bool show)
    { 
        if (gridObject != null)
        {
            gridObject.active = show;
        }

        if (currentItemColoredGrid != null)
        {
            for (int i = 0; i < currentItemColoredGrid.GetLength(0); i++)
            {
                for (int j = 0; j < currentItemColoredGrid.GetLength(1); j++)
                {
                    currentItemColoredGrid[i, j].enabled = show;
                }
            }
        }
    }

    /// <summary>
    /// Looks at the row just above a bought floor item's footprint in the floor busy map. For
    /// example, an item at (2,0) with size (3,2) checks cells x = 2..4 at y = 2. Cells beyond the
    /// room's upper bounds are skipped.
    /// </summary>
    private bool BlockedByDependants(RoomDecoration item)
    {
        if (!item.Data.IsBought())
        {
            return false;
        }

        if (item.GetResource.Layer != ItemLayer.Floor)
        {
            return false;
        }

        var roomSize = PalaceSettings.RoomGridSize;
        var point = item.GetPosition;
        var size = item.GetSize;
        int y = point.y + size.y;
        for (int i = point.x; i < point.x + size.x; i++)
        {
            if (y >= roomSize.y || i >= roomSize.x)
            {
                continue;
            }

            if (busyCells[ItemLayer.Floor][i, y])
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Sets or clears the footprint in the busy map for the item's own layer. Cells past the room's
    /// upper bounds are skipped.
    /// </summary>
    private void WriteBusyMap(RoomDecoration roomDecoration, bool busy)
    {
        var roomSize = PalaceSettings.RoomGridSize;
        var point = roomDecoration.GetPosition;
        var size = roomDecoration.GetSize;
        var layer = roomDecoration.GetResource.Layer;
        for (int y = point.y; y < point.y + size.y; y++)
        {
            for (int x = point.x; x < point.x + size.x; x++)
            {
                if (y >= roomSize.y || x >= roomSize.x)
                {
                    continue;
                }
                busyCells[layer][x, y] = busy;
            }
        }
    }

    /// <summary>
    /// Rebuilds every layer map from scratch out of the room's current items and workbenches.
    /// </summary>
    private void RescanBusyMap()
    {
        busyCells.Clear();
        foreach (var item in layersCache)
        {
            busyCells[item] = new bool[PalaceSettings.RoomGridSize.x, PalaceSettings.RoomGridSize.y];
        }

        var decors = currentRoom.GetAllItems();
        foreach (var decor in decors)
        {
            WriteBusyMap(decor, true);
        }

        var workbenches = currentRoom.GetAllWorkbenches();
        foreach (var workbench in workbenches)
        {
            WriteBusyMap(workbench, true);
        }
    }

    /// <summary>
    /// Returns each tile to the pool and clears the array, so a later MakeCurrentItemGrid starts
    /// fresh.
    /// </summary>
    private void FreeCurrentItemGrid()
    {
        if (currentDecoration == null || currentItemColoredGrid == null)
        {
            return;
        }

        var size = currentDecoration.GetSize;
        for (int i = 0; i < currentItemColoredGrid.GetLength(0); i++)
        {
            for (int j = 0; j < currentItemColoredGrid.GetLength(1); j++)
            {
                Pooler.Return(PoolType.GridTile, currentItemColoredGrid[i, j].gameObject);
            }
        }

        currentItemColoredGrid = null;
    }
    
    /// <summary>
    /// Colours each footprint cell with IsBusy, then applies the same layer rules as
    /// CheckPlacement. A ceiling item away from the top edge gets its top row marked. A raised
    /// floor, door or workbench item without full support gets its bottom row marked.
    /// </summary>
    private void RedrawPlacementGrid()
    {
        if (currentDecoration == null || currentItemColoredGrid == null)
        {
            return;
        }

        var res = currentDecoration.GetResource;
        var position = currentDecoration.GetPosition;
        for (int i = 0; i < res.Size.x; i++)
        {
            for (int j = 0; j < res.Size.y; j++)
            {
                var rend = currentItemColoredGrid[i, j];
                bool isBusy = IsBusy(res, i + position.x, j + position.y);
                rend.color = isBusy ? GridTileBusy : GridTileOk;
            }
        }

        switch (res.Layer)
        {
            case ItemLayer.Floor:
                if (currentDecoration.GetPosition.y > 0 && !CheckBasement(res, position))
                {
                    HighlightCurrentItemGridRow(0);
                }
                break;

            case ItemLayer.Ceiling:
                if (currentDecoration.GetPosition.y != PalaceSettings.RoomGridSize.y - res.Size.y)
                {
                    HighlightCurrentItemGridRow(res.Size.y - 1);
                }
                break;

            case ItemLayer.Door:
                if (currentDecoration.GetPosition.y > 0 && !CheckBasement(res, position))
                {
                    HighlightCurrentItemGridRow(0);
                }
                break;

            case ItemLayer.Workbench:
                if (currentDecoration.GetPosition.y > 0 && !CheckBasement(res, position))
                {
                    HighlightCurrentItemGridRow(0);
                }
                break;
        }
    }

    /// <summary>
    /// Same rules as RedrawPlacementGrid, returned as a boolean. The two switches must stay in
    /// sync, or the colours will disagree with the result.
    /// </summary>
    private bool CheckPlacement(BaseRoomPlaceableItem res, IVector2 pos)
    {
        for (int i = 0; i < res.Size.x; i++)
        {
            for (int j = 0; j < res.Size.y; j++)
            {
                if (IsBusy(res, i + pos.x, j + pos.y))
                {
                    return false;
                }
            }
        }

        switch (res.Layer)
        {
            case ItemLayer.Floor:
                if (pos.y > 0 && !CheckBasement(res, pos))
                {
                    return false;
                }
                break;

            case ItemLayer.Ceiling:
                if (pos.y != PalaceSettings.RoomGridSize.y - res.Size.y)
                {
                    return false;
                }
                break;

            case ItemLayer.Door:
                if (pos.y > 0 && !CheckBasement(res, pos))
                {
                    return false;
                }
                break;

            case ItemLayer.Workbench:
                if (pos.y > 0 && !CheckBasement(res, pos))
                {
                    return false;
                }
                break;
        }

        return true;
    }

    private void HighlightCurrentItemGridRow(int yRow)
    {
        for (int i = 0; i < currentItemColoredGrid.GetLength(0); i++)
        {
            var rend = currentItemColoredGrid[i, yRow];
            rend.color = GridTileBusy;
        }
    }

    /// <summary>
    /// Cells outside the room count as busy. Inside the room, a cell is busy if any layer this item
    /// collides with has it marked.
    /// </summary>
    private bool IsBusy(BaseRoomPlaceableItem item, int x, int y)
    {
        if (x < 0 || y < 0 || x >= PalaceSettings.RoomGridSize.x || y >= PalaceSettings.RoomGridSize.y)
        {
            return true;
        }

        foreach (var layer in busyCells.Keys)
        {
            if (item.CollideWithLayer(layer) && busyCells[layer][x, y])
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Each column of the item must rest on a floor-layer item whose top edge equals position.y,
    /// which covers that column and whose upper cell at that offset is not blocked. For example, an
    /// item at (4,2) of width 2 on a floor item at (3,0) of size (3,2) checks offsets 1 and 2.
    /// </summary>
    private bool CheckBasement(BaseRoomPlaceableItem item, IVector2 position)
    {
        var items = currentRoom.GetAllItemsInLayer(ItemLayer.Floor);
        for (int i = 0; i < item.Size.x; i++)
        {
            bool isBasement = false;
            foreach (RoomDecoration roomPlaceableItem in items)
            {
                var resSizeY = roomPlaceableItem.GetResource.Size.y;
                var pointInBasement = roomPlaceableItem.GetPosition;
                if (pointInBasement.y + resSizeY != position.y)
                {
                    continue;
                }

                if (roomPlaceableItem.GetResource.IsBlockedUpperCell(position.x + i - pointInBasement.x))
                {
                    continue;
                }

                var resSizeX = roomPlaceableItem.GetResource.Size.x;
                if (position.x + i < pointInBasement.x || position.x + i >= pointInBasement.x + resSizeX)
                {
                    continue;
                }

                isBasement = true;
                break;
            }

            if (!isBasement)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Tiles are parented to the item so they move with it. Each is centred in its cell at ((i +
    /// 0.5) * cellSize, (j + 0.5) * cellSize). They start hidden and in the OK colour.
    /// </summary>
    private void MakeCurrentItemGrid()
    {
        if (currentItemColoredGrid != null)
        {
            FreeCurrentItemGrid();
        }

        var size = currentDecoration.GetSize;
        currentItemColoredGrid = new SpriteRenderer[size.x, size.y];
        for (int i = 0; i < size.x; i++)
        {
            for (int j = 0; j < size.y; j++)
            {
                var cell = Pooler.Spawn(PoolType.GridTile, currentDecoration.transform);
                cell.transform.localPosition = new Vector3(i*cellSize + cellSize/2, j*cellSize + cellSize /2, 0);
                currentItemColoredGrid[i, j] = cell.GetComponent<SpriteRenderer>();
                currentItemColoredGrid[i, j].color = GridTileOk;
                currentItemColoredGrid[i, j].enabled = false;
            }
        }
    }

    /// <summary>
    /// Tries up to 20 random positions and sets currentItemCanBePlaced from each check. If every
    /// try fails, it still returns the last position it tried.
    /// </summary>
    private IVector2 FindFreePlace(BaseRoomPlaceableItem res)
    {
        IVector2 pos = null;
        for (int i = 0; i < 20; i++)
        {
            int maxX = PalaceSettings.RoomGridSize.x - res.Size.x;
            int maxY = PalaceSettings.RoomGridSize.y - res.Size.y;
            // Integer Random.Range excludes the upper bound. With 20 columns and width 4, maxX is
            // 16, so x falls in 3..12. The layer switch then fixes y for floor, door, workbench
            // and ceiling items.
            pos = new IVector2(UnityEngine.Random.Range(3, maxX - 3), UnityEngine.Random.Range(0, maxY));

            switch (res.Layer)
            {
                case ItemLayer.Floor:
                case ItemLayer.Door:
                case ItemLayer.Workbench:
                    pos.y = 0;
                    break;

                case ItemLayer.Ceiling:
                    pos.y = PalaceSettings.RoomGridSize.y - res.Size.y;
                    break;
            }

            currentItemCanBePlaced = CheckPlacement(res, pos);

            if (currentItemCanBePlaced)
            {
                return pos;
            }
        }

        return pos;
    }

    [ExEventHandler(typeof(ExEvent.StorageEvents.ItemChoosed))]
    private void StorageItemChoosed(ExEvent.StorageEvents.ItemChoosed e)
    {
        PlaceItemFromStorage(e.Item);
    }
    
    [ExEventHandler(typeof(ExEvent.WorldTouchEvents.DragStart), OnlyIfEnabled = true)]
    private void OnStartDrag(ExEvent.WorldTouchEvents.DragStart e)
    {
        if (!isEditingRoom || object.Equals(currentDecoration, null))
        {
            return;
        }
        
        dragStartItemPosition = currentDecoration.transform.position;
        dragAdditivePosition = Vector3.zero;
        // The drag moves the item only if it began inside the item's rectangle.
        dragAffectsCurrentItem = currentDecoration.IsWorldPointInsideRect(e.World);

        if (dragAffectsCurrentItem)
        {
            ShowGrid(true);
            ExEvent.RoomEditorEvents.StartDragItem.Call();
        }
    }
    
    [ExEventHandler(typeof(ExEvent.WorldTouchEvents.Drag), OnlyIfEnabled = true)]
    private void OnDrag(ExEvent.WorldTouchEvents.Drag e)
    {
        if (!isEditingRoom || !dragAffectsCurrentItem ||  object.Equals(currentDecoration, null))
        {
            return;
        }

        // Sums the frame deltas so the target always comes from the position at drag start.
        dragAdditivePosition += e.WorldTo - e.WorldFrom;
        Vector3 targetWorldPosition = dragStartItemPosition + dragAdditivePosition;

        var targetPosition = currentRoom.WorldToLocalGrid(targetWorldPosition);
        
        // Skips all work while the pointer stays in the same cell.
        if (targetPosition == currentDecoration.GetPosition)
        {
            return;
        }

        var maxSize = currentDecoration.GetSize;
        // Keeps the footprint inside the room. For example, 20 columns and width 4 clamp x to
        // 0..16.
        targetPosition.x = Mathf.Clamp(targetPosition.x, 0, PalaceSettings.RoomGridSize.x - maxSize.x);
        targetPosition.y = Mathf.Clamp(targetPosition.y, 0, PalaceSettings.RoomGridSize.y - maxSize.y);

        currentRoom.MoveItemToCell(currentDecoration, targetPosition);
        // The cell is taken even when invalid. Validity only changes the colours and the result
        // reported at drag end.
        currentItemCanBePlaced = CheckPlacement(currentDecoration.GetResource, targetPosition);
        RedrawPlacementGrid();
    }

    [ExEventHandler(typeof(ExEvent.WorldTouchEvents.DragEnd), OnlyIfEnabled = true)]
    private void OnEndDrag(ExEvent.WorldTouchEvents.DragEnd e)
    {
        if (!dragAffectsCurrentItem || currentDecoration == null)
        {
            return;
        }
        dragAffectsCurrentItem = false;

        // The storage button is allowed for any decor item, for a door that is not bought or is
        // not the room's only door, and for a workbench that is not bought.
        bool storageButtonVisible = (currentDecoration.GetResource is DecorItem);
        bool storageButtonVisibleDoor = (currentDecoration.GetResource is DoorItem) && (!currentDecoration.IsBought || currentRoom.GetDoorsCount() > 1);
        bool storageButtonVisibleWorkbench = currentDecoration.GetResource is WorkbenchItem && !currentDecoration.IsBought;
        bool storageButtonCanBeShowed = storageButtonVisible || storageButtonVisibleDoor || storageButtonVisibleWorkbench;

        bool isMoved = (!object.Equals(currentItemSavedPosition, null) && currentItemSavedPosition != currentDecoration.GetPosition);
        // The grid stays visible after the drag only when the current cell is invalid.
        ShowGrid(!currentItemCanBePlaced);
        ExEvent.RoomEditorEvents.StopDragItem.Call(currentDecoration, currentItemCanBePlaced, storageButtonCanBeShowed, isMoved);
    }
}
