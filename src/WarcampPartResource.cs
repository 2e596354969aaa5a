using System.Collections.Generic;

/// <summary>
/// Серверная версия для WarcampItem
/// </summary>
public class WarcampPartResource : BaseResource {
    /// <summary>
    /// Цена в игровой валюте
    /// </summary>
    public CurrencyAmount price;

    /// <summary>
    /// Цена в ресурсах
    /// </summary>
    public List<ResourceAmount> resourcePrice;

    /// <summary>
    /// Хиро, у которого открывается этот предмет
    /// </summary>
    public HeroItem heroId;

    /// <summary>
    /// base(res) fills the shared fields first. Currency price, resource price and hero are then
    /// read from the item.
    /// </summary>
    public WarcampPartResource(WarcampPartItem res) : base(res) {
        price = res.Price;
        resourcePrice = res.ResourcePrice;
        heroId = res.Hero;
    }
}
