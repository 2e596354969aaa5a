/// <summary>
/// Kinds of pooled objects, one prefab each in the scene's Pooler
/// </summary>
public enum PoolType
{
    RoomDecoration,
    RoomCollectables,
    UniqueRoomLockInfo,
    GridTile,
    PalacePart,
    PalaceDecoration,
    PalaceDecal,
    CurrencyPopup,
    GoldResourceBag,
    ResourceStorageSlot,
    HeroWindowSlot
}
