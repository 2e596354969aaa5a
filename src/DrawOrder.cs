/// <summary>
/// Sorting orders of palace sprites, from back to front:
/// palace walls (parts and decorations, under the rooms) - room walls - characters behind the room (DRAW_ORDER.BEHIND_ROOM)
/// - doors - characters in doors - floor items - worker at his workbench - workbenches - characters in the hall (70)
/// - ceiling items - selected visitor (130) - collectables icons (151).
/// </summary>
public static class DrawOrder
{
    public static int GetOrder(ItemLayer layer)
    {
        switch (layer)
        {
            case ItemLayer.Door:
                return 40;
            case ItemLayer.Workbench:
                return 60;
            case ItemLayer.Ceiling:
                return 90;
            default:
                return 50; // floor
        }
    }

    public static int GetOrder(PalacePartType part)
    {
        switch (part)
        {
            case PalacePartType.SolidFill:
                return -50;
            case PalacePartType.VerticalFill:
                return -45;
            case PalacePartType.Entrace:
                return -40;
            case PalacePartType.Column:
                return -35;
            case PalacePartType.PartitionSliced:
                return -30;
            case PalacePartType.Roof:
                return -25;
            default:
                return -50;
        }
    }

    public static int GetOrder(PalaceDecorationType decoration)
    {
        switch (decoration)
        {
            case PalaceDecorationType.UnderRoof:
                return -27; // under the roof, over the partition
            default:
                return -40;
        }
    }
}
