/*
 * Indexes palace parts by part type and by resource id, building both maps in one pass on first
 * lookup. GetPart returns a random part of the requested type, or logs an error and returns null
 * when the type has no parts. Get resolves one part by id through GetOrDefault.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;


[CreateAssetMenu(menuName = "DB/PalacePartsDatabase")]
public class PalacePartsDatabase : ScriptableObject {
  [SerializeField] public List<PalacePartItem> parts = new List<PalacePartItem>();

  private Dictionary<PalacePartType, List<PalacePartItem>> typeIndex;
  private Dictionary<string, PalacePartItem> idIndex;
  public PalacePartItem GetPart(PalacePartType typ) {
    FillCache();
    if (typeIndex.ContainsKey(typ)) {
      return GetRandom(typeIndex[typ]);
    }

    Debug.LogError("No palace part id " + typ + " found in database: " + name);
    return null;
  }

  private PalacePartItem GetRandom(List<PalacePartItem> list) {
    // Integer Random.Range excludes the maximum, so any index up to Count - 1 can be picked.
    return list[UnityEngine.Random.Range(0, list.Count)];
  }

  public PalacePartItem Get(string resourceId) {
    FillCache();
    return idIndex.GetOrDefault(resourceId);
  }

  private void FillCache() {
    if (typeIndex != null) {
      return;
    }

    typeIndex = new Dictionary<PalacePartType, List<PalacePartItem>>();
    idIndex = new Dictionary<string, PalacePartItem>();

    parts.ForEach(r => {
      typeIndex
          .GetOrUpdate(r.partType, () => new List<PalacePartItem>())
          .Add(r);
      // Add throws on a duplicate ResourceId; typeIndex is already assigned by then, so later
      // calls skip the rebuild and keep the partly filled maps.
      idIndex.Add(r.ResourceId, r);
    });
  }
}
