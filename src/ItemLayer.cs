using System;

/// <summary>
/// Layers of a room's grid that placeable items take; CollideWithMask combines them.
/// Sent to the server as a number.
/// </summary>
[Flags]
public enum ItemLayer
{
    /// <summary>
    /// Each value is its own bit, so layers combine in one mask.
    /// </summary>
    Floor = 1,
    Ceiling = 2,
    Door = 4,
    Workbench = 8
}
