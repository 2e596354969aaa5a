/// <summary>
/// Holds an ADS table item's mission speedup, market crystal and bonus multiplier entries alongside
/// the base id and name.
/// </summary>
public class ADSTableResource : BaseResource {

  public ADSTableItem.ADSMapEntry map;
  public ADSTableItem.ADSMarketEntry market;
  public ADSTableItem.ADSBonusEntry bonus;

  public ADSTableResource(ADSTableItem source) : base(source) {
    map = source.MissionSpeedup;
    market = source.MarketCrystal;
    bonus = source.BonusMultiplier;
  }
}
