/// <summary>
/// Priced item that can be placed in a room, adding its grid size, layer, collision mask, level and
/// rank.
/// </summary>
public class PlaceableResource : PricableResource {

  public IVector2 size;
  public ItemLayer layer;
  public int collideWithMask;
  public int level;
  public int rank;

  protected PlaceableResource() {}
  public PlaceableResource(BaseRoomPlaceableItem resource) : base(resource) {
    size = resource.Size;
    layer = resource.Layer;
    // The collision mask is cast to int, so its numeric value is what is kept.
    collideWithMask = (int)resource.CollideWithMask;
    level = resource.Level;
    rank = resource.Rank;
  }
}
