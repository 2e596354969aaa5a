namespace MiriZa.Match3.LevelConfiguration
{
    /// <summary>
    /// What a level goal counts; GoalInfo.SerializedId is the id of the gem, cell effect or negative (0 for score).
    /// Read from the level config json (Match3Config/NewConfig) as a number or a name, so the numbers must stay.
    /// </summary>
    public enum GoalType
    {
        Gem = 0,
        CellEffect = 1,
        Negative = 2,
        Score = 3
    }
}
