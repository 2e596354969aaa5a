/*
 * Indexes room items by storage category and by resource id, building both dictionaries in one
 * pass on first lookup. GetItems returns null for a category with no items, GetItem returns null
 * for an unknown id without logging, and ClearCachesAndData drops both indexes and empties items.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;

[CreateAssetMenu(menuName = "DB/Items Database")]
public class ItemsDatabase : ScriptableObject {
  public List<BaseRoomItem> items = new List<BaseRoomItem>();

  private Dictionary<StorageCategoryType, List<BaseRoomItem>> storageCategories;
  private Dictionary<string, BaseRoomItem> uuidCache;

  public List<BaseRoomItem> GetItems(StorageCategoryType category) {
    FillCache();
    if (!storageCategories.ContainsKey(category)) {
      return null;
    }

    // Returns the cached list itself, so a caller that changes it also changes the index.
    return storageCategories[category];
  }

  public BaseRoomItem GetItem(string uuid) {
    FillCache();
    return !uuidCache.ContainsKey(uuid) ? null : uuidCache[uuid];
  }

  private void FillCache() {
    // Only storageCategories is checked because both dictionaries are always assigned together.
    if (storageCategories != null) {
      return;
    }

    uuidCache = new Dictionary<string, BaseRoomItem>();
    storageCategories = new Dictionary<StorageCategoryType, List<BaseRoomItem>>();
    foreach (var item in items) {
      if (!storageCategories.ContainsKey(item.StorageCategory)) {
        storageCategories.Add(item.StorageCategory, new List<BaseRoomItem>());
      }

      storageCategories[item.StorageCategory].Add(item);
      // A duplicate ResourceId makes Add throw.
      uuidCache.Add(item.ResourceId, item);
    }
  }

  public void ClearCachesAndData() {
    uuidCache = null;
    storageCategories = null;
    items.Clear();
  }

  /// <summary>
  /// Scans items directly, so the result does not depend on the cache.
  /// </summary>
  public int GetCountOnLevel(int level) {
    int count = 0;
    foreach (var item in items) {
      if (item.Level == level) {
        count++;
      }
    }

    return count;
  }
}
