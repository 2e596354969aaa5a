/*
 * Holds workbench assets with an id index that is built on first lookup. It resolves workbenches
 * by id, counts them by level and applies updates from a workbench resource database. An unknown
 * id logs an error and returns null.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "DB/WorkbenchesStorage Database")]
public class WorkbenchesDatabase : ScriptableObject, Database.IRefreshableDatabase<WorkbenchResource> {
  public List<WorkbenchItem> workbenches = new List<WorkbenchItem>();

  private Dictionary<string, WorkbenchItem> resourceIdMap;

  public WorkbenchItem Get(string resourceId) {
    FillCache();
    if (resourceIdMap.ContainsKey(resourceId)) {
      return resourceIdMap[resourceId];
    }

    Debug.LogError("No WorkbenchItem id " + resourceId + " found in database: " + name);
    return null;
  }

  private void FillCache() {
    if (resourceIdMap != null) {
      return;
    }

    resourceIdMap = new Dictionary<string, WorkbenchItem>();

    // A duplicate ResourceId makes Add throw.
    workbenches.ForEach(r => resourceIdMap.Add(r.ResourceId, r));
  }

  public void Clear() {
    resourceIdMap = null;
  }

  public List<WorkbenchItem> GetAll() {
    // Returns the serialized list itself, so changes made by a caller change the database.
    return workbenches;
  }

  public void Refresh(ResourceDatabase<WorkbenchResource> db) {
    foreach (var workResource in db.database) {
      // When Get finds no workbench it logs an error and returns null, and the loop moves on to
      // the next resource.
      var workItem = Get(workResource.guid);
      if (workItem == null) {
        continue;
      }

      workItem.Refresh(workResource);
    }
  }

  /// <summary>
  /// Scans workbenches directly and does not use the id cache.
  /// </summary>
  public int GetCountOnLevel(int level) {
    int count = 0;
    foreach (var workbench in workbenches) {
      if (workbench.Level == level) {
        count++;
      }
    }

    return count;
  }
}
