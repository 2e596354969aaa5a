/// <summary>
/// Side of a room a frame goes on (FrameDatabase keeps left and right frames)
/// </summary>
public enum RoomFrameType
{
    Left,
    Right
}
