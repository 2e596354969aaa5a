/*
 * Maps a total worker count to its price through a dictionary built from entries on the first
 * request.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Formula/Workers price table")]
public class WorkersPriceTableItem : IdentifiableScriptable {
  [Serializable]
  public class WorkerEntry {
    public int workersTotal;
    public CurrencyAmount price;
  }

  public List<WorkerEntry> entries;

  Dictionary<int, CurrencyAmount> _cache;

  public CurrencyAmount GetPriceFor(int workersTotal) {
    FillCache();

    // The indexer needs an exact workersTotal match; any other count throws KeyNotFoundException.
    return _cache[workersTotal];
  }

  void FillCache() {
    if (_cache != null) {
      return;
    }

    _cache = new Dictionary<int, CurrencyAmount>();
    foreach (var entry in entries) {
      // Two entries with the same workersTotal make Add throw.
      _cache.Add(entry.workersTotal, entry.price);
    }
  }
}
