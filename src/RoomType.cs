/// <summary>
/// Kind of a room (UniqueRoomItem.RoomType): simple rooms and the unique ones.
/// Sent to the server as a number (RoomResource.roomType).
/// </summary>
public enum RoomType
{
    Simple = 0,
    Throne = 1,
    Storage = 2,
    Workers = 3
}
