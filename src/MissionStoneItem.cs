/*
 * Map stone asset linking a location and a mission to the stones after it and the mission groups
 * it unlocks.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Map/Stone")]

public class MissionStoneItem : IdentifiableScriptable
{
    public bool UnlockedByDefault;
    public LocationItem Location;
    public MissionGroupItem Mission;
    public List<MissionStoneItem> NextStones;
    public List<MissionGroupItem> GroupsToUnlock;
}
