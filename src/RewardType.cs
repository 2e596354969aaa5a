/// <summary>
/// Kinds of a chest's rewards as the chest window shows them
/// </summary>
public enum RewardType
{
    Gold,
    Crystal,
    Resource
}
