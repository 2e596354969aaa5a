/// <summary>
/// Decorations on the palace's sides. The one-cell kinds are 0 and 1:
/// PalaceDecorationsDatabase picks one of them by number.
/// </summary>
public enum PalaceDecorationType
{
    OneCell = 0,
    OneCellThin = 1,
    TwoCell = 2,
    UnderRoof = 3
}
