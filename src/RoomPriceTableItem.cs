/*
 * Lists room prices by total room count, as serialized rows with no lookup logic.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


[CreateAssetMenu(menuName = "Formula/Room price table")]
public class RoomPriceTableItem : IdentifiableScriptable {

  [Serializable]
  public class RoomEntry {
    public int totalRooms;
    public CurrencyAmount price;
  }

  public List<RoomEntry> entries;
}
