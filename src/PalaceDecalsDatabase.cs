/*
 * Indexes palace decals by decal type and by resource id, building both maps in one pass on first
 * use. Get resolves an id through GetOrDefault. GetRandomDecal picks one decal of a type at
 * random, and logs an error and returns null when that type has no entry.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;

[CreateAssetMenu(menuName = "DB/Palace decals")]
public class PalaceDecalsDatabase : ScriptableObject {
  [SerializeField] public List<PalaceDecalItem> decals = new List<PalaceDecalItem>();

  private Dictionary<PalaceDecalType, List<PalaceDecalItem>> typeIndex;
  private Dictionary<string, PalaceDecalItem> idIndex;

  public PalaceDecalItem Get(string resourceId) {
    FillCache();
    return idIndex.GetOrDefault(resourceId);
  }

  public PalaceDecalItem GetRandomDecal(PalaceDecalType typ) {
    FillCache();
    if (typeIndex.ContainsKey(typ)) {
      return GetRandom(typeIndex[typ]);
    }

    Debug.LogError("No palace decal id " + typ + " found in database: " + name);
    return null;
  }

  private PalaceDecalItem GetRandom(List<PalaceDecalItem> list) {
    // Integer Random.Range excludes the maximum, so every index from 0 to Count - 1 can be picked.
    return list[UnityEngine.Random.Range(0, list.Count)];
  }

  private void FillCache() {
    if (typeIndex != null) {
      return;
    }

    typeIndex = new Dictionary<PalaceDecalType, List<PalaceDecalItem>>();
    idIndex = new Dictionary<string, PalaceDecalItem>();

    decals.ForEach(r => {
      typeIndex
          .GetOrUpdate(r.DecalType, () => new List<PalaceDecalItem>())
          .Add(r);
      // A duplicate ResourceId makes Add throw.
      idIndex.Add(r.ResourceId, r);
    });
  }
}
