/*
 * Placeable room item asset for decor that adds no members.
 */
using UnityEngine;


[CreateAssetMenu(menuName = "Items/Decor")]
public class DecorItem : BaseRoomPlaceableItem {
}
