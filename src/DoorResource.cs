/*
 * Placeable door whose fields all come from the PlaceableResource copy of a DoorItem.
 */
using System;

[System.Serializable]
public class DoorResource : PlaceableResource {
  public DoorResource(DoorItem door) : base(door) {
  }
}
