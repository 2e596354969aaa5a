/*
 * Door asset type that only adds a create-menu entry to placeable room items.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Items/Door")]
public class DoorItem : BaseRoomPlaceableItem
{
}
