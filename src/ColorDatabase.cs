/*
 * Id-keyed lookup of color items through the shared cached database.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "DB/ColorDatabase")]
public class ColorDatabase: BasicDatabase<ColorItem> {
}
