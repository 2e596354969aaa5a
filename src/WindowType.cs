/// <summary>
/// Kind of a window (BaseWindow.WindowType), sent with the windows' events
/// </summary>
public enum WindowType
{
    DialogWindow,
    SettingsWindow,
    LevelupWindow,
    StorageWindow,
    Market,
    ChestOpenWindow,
    PalaceEditorWindow,
    RoomAddWindow,
    RoomEditorWindow,
    VisitorWindow,
    WorkbenchWindow,
    WorkbenchSecondPart,
    WorkbenchShopWindow,
    MapMainWindow,
    MissionWindow,
    TrainingCamp,
    WarcampShop,
    WarcampUnitShop
}
