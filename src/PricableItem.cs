/// <summary>
/// Identifiable asset that adds a currency price and a storage category.
/// </summary>
public abstract class PricableItem : IdentifiableScriptable
{
    public CurrencyAmount Price;
    public StorageCategoryType StorageCategory;
}
