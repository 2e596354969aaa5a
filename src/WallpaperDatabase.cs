/*
 * Id-keyed lookup of wallpaper items through the shared cached database.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "DB/WallpaperDatabase")]
public class WallpaperDatabase : BasicDatabase<WallpaperItem> {

}
