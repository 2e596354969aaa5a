/*
 * Indexes palace decorations by type and by resource id, building both maps in one pass on first
 * use, and picks random decor for a palace cell. The boolean overload chooses a type and passes it
 * to the typed overload. The typed overload picks at random within that type, or logs an error and
 * returns null when the type has no entry.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;

[CreateAssetMenu(menuName = "DB/Palace Decor")]
public class PalaceDecorationsDatabase : ScriptableObject {
  [SerializeField] public List<PalaceDecorationItem> decor = new List<PalaceDecorationItem>();

  /// <summary>
  /// Kept out of serialization, so the indexes are rebuilt from decor rather than stored in the
  /// asset.
  /// </summary>
  [NonSerialized] private Dictionary<PalaceDecorationType, List<PalaceDecorationItem>> typeIndex;
  [NonSerialized] private Dictionary<string, PalaceDecorationItem> idIndex;

  public PalaceDecorationItem GetRandomDecor(bool isUnderRoof, bool canPlaceBigDecor) {
    if (isUnderRoof) {
      return GetRandomDecor(PalaceDecorationType.UnderRoof);
    }

    // Range(0, 4) gives 0 to 3, so when big decor is allowed TwoCell is chosen with a 1 in 4
    // chance.
    var bigDecorChance = UnityEngine.Random.Range(0, 4);
    if (canPlaceBigDecor && bigDecorChance == 0) {
      return GetRandomDecor(PalaceDecorationType.TwoCell);
    }

    // Range(0, 5) gives 0 to 4, so value 1 is chosen 1 time in 5 and value 0 otherwise.
    var chooseRandomDecorSize = UnityEngine.Random.Range(0, 5) == 0 ? 1 : 0;
    // The cast maps 0 and 1 to whichever decoration types have those underlying values.
    var decorType = (PalaceDecorationType) chooseRandomDecorSize;
    return GetRandomDecor(decorType);
  }

  public PalaceDecorationItem GetRandomDecor(PalaceDecorationType typ) {
    FillCache();
    if (typeIndex.ContainsKey(typ)) {
      return GetRandom(typeIndex[typ]);
    }

    Debug.LogError("No palace decor id " + typ + " found in database: " + name);
    return null;
  }

  private PalaceDecorationItem GetRandom(List<PalaceDecorationItem> list) {
    return list[UnityEngine.Random.Range(0, list.Count)];
  }

  public PalaceDecorationItem Get(string resourceId) {
    FillCache();
    // A null id returns null before it reaches the dictionary lookup.
    if (resourceId == null) {
      return null;
    }

    return idIndex.GetOrDefault(resourceId);
  }

  private void FillCache() {
    if (typeIndex != null) {
      return;
    }

    typeIndex = new Dictionary<PalaceDecorationType, List<PalaceDecorationItem>>();
    idIndex = new Dictionary<string, PalaceDecorationItem>();

    decor.ForEach(r => {
      typeIndex
          .GetOrUpdate(r.decorType, () => new List<PalaceDecorationItem>())
          .Add(r);
      idIndex.Add(r.ResourceId, r);
    });
  }
}
