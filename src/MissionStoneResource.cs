/*
 * Mission stone copied from a MissionStoneItem: whether it starts unlocked, its location and
 * mission, and its lists of next stones and mission groups to unlock.
 */
using System.Collections.Generic;

[System.Serializable]
public class MissionStoneResource : BaseResource {

  public bool unlockedByDefault;
  public LocationItem locationResourceId;
  public MissionGroupItem missionId;
  public List<MissionStoneItem> nextStonesIds;
  public List<MissionGroupItem> groupsToUnlockIds;

  public MissionStoneResource(MissionStoneItem res) : base(res) {
    unlockedByDefault = res.UnlockedByDefault;
    locationResourceId = res.Location;
    nextStonesIds = res.NextStones;
    groupsToUnlockIds = res.GroupsToUnlock;
    missionId = res.Mission;
  }
}
