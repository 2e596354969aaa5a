/*
 * Color option carrying only the base id, name and price copied from a ColorItem.
 */
using System;

[System.Serializable]
public class ColorResource : PricableResource {
  public ColorResource(ColorItem color) : base(color) {}
}
