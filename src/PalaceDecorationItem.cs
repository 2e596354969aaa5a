/*
 * Palace decoration asset pairing a decoration type with a sprite.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Palace/Palace decor item")]
public class PalaceDecorationItem : IdentifiableScriptable
{
    public PalaceDecorationType decorType;
    public Sprite Sprite;
}
