/*
 * Palace part asset with a part type, a sprite, a material and a tint color that defaults to
 * white.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Palace/Palace part item")]
public class PalacePartItem : IdentifiableScriptable
{
    public PalacePartType partType;
    public Sprite Sprite;
    public Material Material;
    public Color PartColor = Color.white;
}
