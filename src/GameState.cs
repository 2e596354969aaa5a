/// <summary>
/// Game scenes; a value's name is the name of its scene (GameManager loads newState.ToString()).
/// </summary>
public enum GameState
{
    None,
    Begin,
    PalaceScene,
    MapScene,
    Match3Scene,
    WarcampScene
}
