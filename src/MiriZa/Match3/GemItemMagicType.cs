namespace MiriZa.Match3
{
    /// <summary>
    /// What a magic gem blows when it is used (see GameBoard.OnMagicUsed).
    /// Stored in the GemItem assets, so the numbers must stay.
    /// </summary>
    public enum GemItemMagicType
    {
        None = 0,
        Cross5 = 1,
        Circle13 = 2,
        HorizontalLine = 3,
        VerticalLine = 4
    }
}
