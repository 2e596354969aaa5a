/*
 * Keeps in-memory indexes of decoration items, rebuilt from a full list by Refresh and then
 * patched item by item. Each accepted item sits in ById, keyed by id, and its id is listed under
 * its resource id and under its storage category. A separate set holds the ids currently in
 * storage. StorageItem and PlaceItem change an existing record through Update, and the query
 * methods read these indexes to answer what is stored and where.
 */
using System.Collections.Generic;
using System.Linq;
using LastHero.Network.Data;
using UnityEngine;

public class DecorationsStorage
{
    /// <summary>
    /// Master record per item id; the other three collections hold only ids and look the records up
    /// here.
    /// </summary>
    static readonly Dictionary<string, DecorationItemData> ById = new Dictionary<string, DecorationItemData>();
    static readonly HashSet<string> Storage = new HashSet<string>();
    static readonly Dictionary<string, List<string>> ByResource = new Dictionary<string, List<string>>();
    /// <summary>
    /// The category comes from the room item found in UniformItemDatabase, not from the item data
    /// itself.
    /// </summary>
    static readonly Dictionary<StorageCategoryType, List<string>> ByCategory = new Dictionary<StorageCategoryType, List<string>>();

    public static void Refresh(List<DecorationItemData> data)
    {
        ById.Clear();
        ByResource.Clear();
        ByCategory.Clear();
        // All four indexes are emptied first, so every item in the new list goes through Add
        // rather than Update.
        Storage.Clear();

        PatchStorage(data);
    }

    #region storage
    public static void PatchStorage(List<DecorationItemData> data) { foreach (var d in data) PatchStorage(d); }
    public static void PatchStorage(DecorationItemData data)
    {
        // A known id only has its record replaced and its storage flag applied; its resource and
        // category lists are left as they were.
        if (ById.ContainsKey(data.id))
            Update(data);
        else
            Add(data);
    }
    
    private static void Add(DecorationItemData d)
    {
        var resource = UniformItemDatabase.GetRoomItem(d.resourceId);
        // An item whose resource is not found is logged and left out of every index.
        if (resource == null)
        {
            Debug.LogError($"No placeable res found in databases: {d.resourceId}");
            return;
        }

        ById.Add(d.id, d);
        ByResource.GetOrUpdate(d.resourceId, () => new List<string>()).Add(d.id);
        ByCategory.GetOrUpdate(resource.StorageCategory, () => new List<string>()).Add(d.id);
        if (d.inStorage)
            Storage.Add(d.id);
    }
    private static void Update(DecorationItemData d)
    {
        ById[d.id] = d;
        if (d.inStorage)
            Storage.Add(d.id);
        else
            Storage.Remove(d.id);
    }


    public static void StorageItem(string id)
    {
        if (!ById.ContainsKey(id))
        {
            Debug.LogWarning($"StorageItem: item id not found: {id}");
            return;
        }

        Update((DecorationItemData) ById[id].WithStorage());
    }

    public static void PlaceItem(string itemId, string roomId, IVector2 pos)
    {
        if (!ById.ContainsKey(itemId))
        {
            Debug.LogWarning($"PlaceItem: item id not found: {itemId}");
            return;
        }

        Update((DecorationItemData) ById[itemId].WithRoom(roomId, pos));
    }
    #endregion

    public static DecorationItemData Get(string id)
    {
        return ById.GetOrDefault(id);
    }

    public static List<DecorationItemData> GetDecorList() => ById.Values.ToList();
    public static List<DecorationItemData> GetInStorage(StorageCategoryType cat)
    {
        var ids = ByCategory.ContainsKey(cat) ? ByCategory[cat] : new List<string>();
        var result = new List<DecorationItemData>();
        // Category lists include placed items too, so the current inStorage flag filters them. An
        // unknown category yields an empty list.
        foreach (var id in ids) if (ById[id].inStorage) result.Add(ById[id]);
        return result;
    }

    /// <summary>
    /// Returns the internal set itself, so callers see later patches to it.
    /// </summary>
    public static HashSet<string> GetInStorage() => Storage;

    public static DecorationItemData GetFirstStorageItem(BaseRoomItem resource)
    {
        if (!ByResource.ContainsKey(resource.ResourceId) || ByResource[resource.ResourceId].Count == 0)
            return null;
        // Example: ids [a, b] for the resource with only b in storage gives b. Find gives null
        // when none is stored, which is passed on.
        var itemId = ByResource[resource.ResourceId].Find(i => ById[i].inStorage);
        if (itemId == null)
            return null;
        return ById[itemId];
    }

    public static int GetStorageCount(string resourceId)
    {
        // A resource with no decorations counts as zero.
        return ByResource.GetOrUpdate(resourceId, () => new List<string>())
            .Count(i => ById[i].inStorage);
    }

    public static int GetStorageCount() => Storage.Count;
}
