using UnityEngine;

public static class SpriteExtensions
{
    /// <summary>
    /// Size of the sprite in world units at scale 1
    /// </summary>
    public static Vector2 GetWorldSize(this Sprite sprite)
    {
        return sprite.bounds.size;
    }
}
