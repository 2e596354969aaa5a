/*
 * Generic asset lookup by resource id: Get builds a dictionary from Items on first use and reuses
 * it until Clear drops it. An unknown id logs an error and returns null.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;

public class BasicDatabase<T> : ScriptableObject where T : IdentifiableScriptable {
  private Dictionary<string, T> resourceIdMap;

  public List<T> Items = new List<T>();

  public T Get(string resourceId) {
    FillCache();

    if (resourceIdMap.ContainsKey(resourceId)) {
      return resourceIdMap[resourceId];
    }

    Debug.LogError("No " + typeof(T) + " id " + resourceId + " found in database: " + name);
    return null;
  }

  private void FillCache() {
    if (resourceIdMap != null) {
      return;
    }

    resourceIdMap = new Dictionary<string, T>();

    // Add throws if two items share a ResourceId.
    Items.ForEach(r => resourceIdMap.Add(r.ResourceId, r));
  }

  public void Clear() {
    resourceIdMap = null;
  }
}
