/*
 * Unique room asset with a room type, extra occupied grid cells, an always-enabled flag and a
 * description key for its disabled state.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Rooms/Unique Room item")]
public class UniqueRoomItem : IdentifiableScriptable
{
    public RoomType RoomType;
    public List<IVector2> AdditionalBusyCells;
    public bool AlwaysEnabled;
    public string DisabledDescKey;
}
