/// <summary>
/// What a character does at a node of its path
/// </summary>
public enum PathNodeType
{
    Simple,
    Destroy,
    Hide,
    SwitchLayer,
    Teleport,
    Wait
}
