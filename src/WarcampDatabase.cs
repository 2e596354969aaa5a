/*
 * Indexes warcamp parts by their own resource id and by their hero's resource id, building both
 * maps together on first lookup. Each lookup logs an error and returns null when its key is
 * missing.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;

[CreateAssetMenu(menuName = "DB/WarcampPartItem Database")]
public class WarcampDatabase : ScriptableObject {
  public List<WarcampPartItem> Parts = new List<WarcampPartItem>();

  private Dictionary<string, WarcampPartItem> _resourceIdMap;
  private Dictionary<string, WarcampPartItem> _heroIdMap;

  public WarcampPartItem Get(string partId) {
    FillCache();

    if (_resourceIdMap.ContainsKey(partId)) {
      return _resourceIdMap[partId];
    }

    Debug.LogError("No WarcampPartItem id " + partId + " found in database: " + name);
    return null;
  }
  
  public WarcampPartItem GetByHeroId(string heroId) {
    FillCache();

    if (_heroIdMap.ContainsKey(heroId)) {
      return _heroIdMap[heroId];
    }

    Debug.LogError("No WarcampPartItem id " + heroId + " found in database: " + name);
    return null;
  }

  private void FillCache() {
    if (_resourceIdMap != null) {
      return;
    }

    _resourceIdMap = new Dictionary<string, WarcampPartItem>();
    _heroIdMap = new Dictionary<string, WarcampPartItem>();

    Parts.ForEach(r => {
      _resourceIdMap.Add(r.ResourceId, r);
      // Each part needs a non-null Hero, and a hero may belong to only one part; otherwise this
      // line throws.
      _heroIdMap.Add(r.Hero.ResourceId, r);
    });
  }

  public void Clear() {
    // Only _resourceIdMap is reset, but FillCache checks just that field, so the next lookup
    // rebuilds both maps.
    _resourceIdMap = null;
  }
}
