/*
 * Defines per-level progression rows and a table asset that reads them by one-based level, so
 * level 1 maps to Entries[0].
 */
using System;
using UnityEngine;

[Serializable]
public class LevelTableEntry {
  /// <summary>
  /// Skipped by Json.NET serialization and hidden in the inspector.
  /// </summary>
  [Newtonsoft.Json.JsonIgnore]
  [HideInInspector]
  public string name;
  public int level;
  public long exp;
  public int heroesCount;
  public int emptyRooms;
  public int moodRank;
  public int minVisitors;
  public int maxVisitors;
  public CurrencyAmount[] currencyReward;
}


[CreateAssetMenu(menuName = "Formula/ExpFormula")]
public class LevelTableItem : IdentifiableScriptable {
  public LevelTableEntry[] Entries;


  /// <summary>
  /// A level below 1 or above Entries.Length throws an index exception.
  /// </summary>
  public long GetForLevel(int level) {
    return Entries[level - 1].exp;
  }

  public LevelTableEntry GetEntryForLevel(int level) {
    return Entries[level - 1];
  }
}
