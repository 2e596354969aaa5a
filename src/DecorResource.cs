/*
 * Placeable decoration whose fields all come from the PlaceableResource copy of a DecorItem.
 */
using System;

[System.Serializable]
public class DecorResource : PlaceableResource {
  public DecorResource(DecorItem decor) : base(decor) {}
}
