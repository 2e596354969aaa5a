/*
 * Wallpaper asset type that adds nothing to the base room item.
 */
using UnityEngine;

public class WallpaperItem : BaseRoomItem
{
}
