/*
 * Starting palace settings copied from a PalaceSettingsItem. They cover the palace corner limits
 * and room grid size, and the default rooms, doors, colors, frames, wallpapers, warcamp, wallet,
 * resources and worker count. They also reference the level table and the speedup, gold-to-exp and
 * cryToGold formulas.
 */
using System.Collections.Generic;
using System.Linq;

[System.Serializable]
public class PalaceResource : BaseResource {

  public IVector2 bottomLeft;
  public IVector2 topRight;
  public IVector2 roomGridSize;
  public List<PalaceSettingsItem.DefaultRoomSetting> defaultRooms;
  public List<string> defaultDoors;
  public List<string> defaultColors;
  public List<string> defaultWallpapers;
  public List<string> defaultFrames;
  public CurrencyAmount[] defaultCurrencies;
  public ResourceAmount[] defaultResources;
  public int defaultWorkers;
  public List<string> defaultWarcamp;
  public LevelTableItem levelTableId;
  public GameFormula speedupTimeFormulaId;
  public GameFormula goldToExpFormulaId;
  public GameFormula cryToGoldFormulaId;

  public PalaceResource(PalaceSettingsItem source) : base(source) {
    roomGridSize = source.RoomGridSize;
    // The corner limits are kept as given by the settings item; nothing here checks that
    // bottomLeft lies below and left of topRight.
    bottomLeft = source.PalaceBottomLeftLimit;
    topRight = source.PalaceTopRightLimit;

    defaultRooms = source.DefaultRooms;
    // Doors, colors, frames, wallpapers and warcamp items are stored as ResourceId strings instead
    // of item references; each becomes a new list in the source order.
    defaultDoors = source.DefaultDoors.Select(d => d.ResourceId).ToList();
    defaultColors = source.DefaultColors.Select(c => c.ResourceId).ToList();
    defaultFrames = source.DefaultFrames.Select(c => c.ResourceId).ToList();
    defaultWallpapers = source.DefaultWallpapers.Select(c => c.ResourceId).ToList();
    // The wallet and resource arrays are assigned directly, so this resource shares them with the
    // settings item.
    defaultCurrencies = source.DefaultWallet;
    defaultResources = source.DefaultResources;
    defaultWarcamp = source.DefaultWarcamp.Select(c => c.ResourceId).ToList();

    speedupTimeFormulaId = source.SpeedupTimeFormula;
    levelTableId = source.LevelTable;
    goldToExpFormulaId = source.GoldToExpFormula;
    cryToGoldFormulaId = source.CryToGoldFormula;
    defaultWorkers = source.DefaultWorkers;
  }
}
