/// <summary>
/// Level table resource holding the entries array taken from a LevelTableItem.
/// </summary>
public class LevelTableResource : BaseResource {

  public LevelTableEntry[] entries;

  public LevelTableResource(LevelTableItem source) : base(source) {
    entries = source.Entries;
  }
}
