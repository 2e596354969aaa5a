/// <summary>
/// Resource with a price read from a PricableItem; it is the base of the chest, color and placeable
/// resources.
/// </summary>
public class PricableResource : BaseResource {

  public CurrencyAmount price;

  protected PricableResource() {}
  public PricableResource(PricableItem resource) : base(resource) {
    price = resource.Price;
  }
}
