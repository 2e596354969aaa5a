using System.Collections.Generic;

/// <summary>
/// Palace grid helpers
/// </summary>
public static class PalaceUtils
{
    /// <summary>
    /// All cells a room takes: its own cell and, for a unique room, the additional busy cells of its item (offsets from it)
    /// </summary>
    public static List<IVector2> GetCellsOfRoom(bool isUnique, string resourceId, IVector2 pos)
    {
        var cells = new List<IVector2> { pos };
        if (!isUnique)
        {
            return cells;
        }

        var room = UniformItemDatabase.GetRoomById(resourceId);
        foreach (var offset in room.AdditionalBusyCells)
        {
            if (offset.x == 0 && offset.y == 0)
            {
                continue;
            }

            cells.Add(pos + offset);
        }

        return cells;
    }
}
