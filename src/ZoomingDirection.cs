/// <summary>
/// Direction of the player's pinch zoom
/// </summary>
public enum ZoomingDirection
{
    None,
    ZoomIn,
    ZoomOut
}
