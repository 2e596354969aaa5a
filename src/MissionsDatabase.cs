/*
 * Id-keyed lookup of mission group items through the shared cached database.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "DB/Missions Database")]
public class MissionsDatabase : BasicDatabase<MissionGroupItem> {
}
