/// <summary>
/// How a room item is shown: its sprite, or an instance of its prefab
/// </summary>
public enum ItemDisplayType
{
    Sprite,
    Prefab
}
