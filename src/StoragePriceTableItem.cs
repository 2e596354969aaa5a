/*
 * Gives the price of the next storage upgrade. It finds the palace's current storage in a copy of
 * entries sorted by total space and returns the price of the entry after it, or
 * CurrencyAmount.Empty when there is no next entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


[CreateAssetMenu(menuName = "Formula/Storage price table")]
public class StoragePriceTableItem : IdentifiableScriptable {

  [Serializable]
  public class StorageEntry {
    public int totalSpace;
    public CurrencyAmount price;
  }

  public List<StorageEntry> entries;

  [NonSerialized]
  List<StorageEntry> _sortedEntries;

  public CurrencyAmount GetPriceForNextStorage() {
    FillCache();
    var currentStorageSpace = Palace.GetPalace().storage;

    var currentStorageIndex = 0;
    // With sorted spaces 100, 200, 300 and storage 200 the index stops at 1, so the 300 price is
    // returned; storage 50 keeps index 0 and returns the 200 price.
    for (var i = 0; i < _sortedEntries.Count; i++) {
      if (currentStorageSpace < _sortedEntries[i].totalSpace) {
        break;
      }
      currentStorageIndex = i;
    }

    var nextIndex = currentStorageIndex + 1;
    if (nextIndex < _sortedEntries.Count) {
      return _sortedEntries[nextIndex].price;
    }

    return CurrencyAmount.Empty;
  }

  void FillCache() {
    // An empty sorted copy counts as unfilled and is rebuilt on every call.
    if (_sortedEntries != null && _sortedEntries.Count > 0) {
      return;
    }

    _sortedEntries = entries.OrderBy((e) => e.totalSpace).ToList();
  }
}
