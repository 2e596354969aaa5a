/// <summary>
/// Parts the palace's walls are built of
/// </summary>
public enum PalacePartType
{
    SolidFill,
    VerticalFill,
    PartitionSliced,
    Entrace,
    Roof,
    Column
}
