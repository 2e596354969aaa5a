/*
 * Data for a room item placed on a grid: its size, display type, layer and blocked upper cells,
 * with helpers that check a cell list and a layer mask.
 */
using UnityEngine;

public abstract class BaseRoomPlaceableItem : BaseRoomItem
{
    public IVector2 Size                     = new IVector2();
    public ItemDisplayType DisplayType;
    public int[] BlockedUpperCells;

    public ItemLayer Layer                   = 0;

    [HideInInspector]
    public ItemLayer CollideWithMask         = 0;

    /// <summary>
    /// Scans BlockedUpperCells in order and returns true on the first match, so a cell listed twice
    /// gives the same result.
    /// </summary>
    public bool IsBlockedUpperCell (int cell)
    {
        for (int i = 0; i < BlockedUpperCells.Length; i++)
        {
            if (BlockedUpperCells[i] == cell)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// True only when every bit of layer is also set in CollideWithMask; with mask 0b0110, layer
    /// 0b0010 gives true and layer 0b0011 gives false, and a zero layer always gives true.
    /// </summary>
    public bool CollideWithLayer (ItemLayer layer)
    {
        return (CollideWithMask & layer) == layer;
    }
}
