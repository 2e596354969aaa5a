/*
 * Palace decal asset holding a sprite and its decal type.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Palace/Decal")]
public class PalaceDecalItem : IdentifiableScriptable
{
    public Sprite Sprite;
    public PalaceDecalType DecalType;
}
