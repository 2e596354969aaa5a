/*
 * Room item asset that carries a single color value.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Items/Color item")]
public class ColorItem : BaseRoomItem {
  public Color color;
}
