/// <summary>
/// Kinds of local notifications; the name makes the settings key of the last one sent
/// </summary>
public enum PushType
{
    Craft,
    Missions,
    Retention
}
