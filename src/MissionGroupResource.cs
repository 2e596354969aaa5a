/*
 * Mission group data: whether the group is disposable, unlocked by default or a boss, plus its
 * location, the room it unlocks and its variants. Each source variant is wrapped in a
 * MissionGroupEntryResource holding its variant id, enemy and chest.
 */
using System;
using System.Linq;

[System.Serializable]
public class MissionGroupResource : BaseResource {

  public bool isDisposable;
  public bool unlockedByDefault;
  public bool isBoss;
  public LocationItem locationResourceId;
  public MissionGroupEntryResource[] variants;
  public ChestItem[] chestIds;
  public UniqueRoomItem unlockRoomId;

  public MissionGroupResource(MissionGroupItem res) : base(res) {
    isDisposable = res.IsDisposable;
    unlockedByDefault = res.UnlockedByDefault;
    isBoss = res.IsBoss;
    locationResourceId = res.Location;
    // Builds a new array with one entry resource per source variant, in the source order.
    variants = res.Variants.Select(e => new MissionGroupEntryResource(e)).ToArray();
    unlockRoomId = res.UnlockRoom;
  }
}

[System.Serializable]
public class MissionGroupEntryResource {

  public int variantId;
  public EnemyItem enemyId;
  public ChestItem chestId;

  public MissionGroupEntryResource(MissionGroupEntry entry) {
    variantId = entry.VariantId;
    enemyId = entry.Enemy;
    chestId = entry.Chest;
  }
}
