/// <summary>
/// Zoom levels the world camera anchors to (WorldCamera.ZoomAnchors), from the closest
/// </summary>
public enum AnchorType
{
    Room,
    BiggerThanOneRoom,
    TwoRooms,
    SixRooms
}
