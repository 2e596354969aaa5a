using TMPro;
using UnityEngine;

/// <summary>
/// MapMission variant for stone missions, holding a serialized MissionStoneItem.
/// </summary>
[RequireComponent(typeof(MapMissionStone))]
public class MapMissionStone : MapMission
{
    [SerializeField]
    MissionStoneItem StoneItem;
}
