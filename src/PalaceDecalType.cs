/// <summary>
/// Decals on the palace's empty cells
/// </summary>
public enum PalaceDecalType
{
    Common,
    Rare,
    UnderRoof
}
