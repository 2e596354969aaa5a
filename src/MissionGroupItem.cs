/*
 * Mission group asset with unlock flags, a location, the room it unlocks and enemy and chest
 * variants looked up by id.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Map/Mission Group")]
public class MissionGroupItem : IdentifiableScriptable
{
    public bool IsDisposable;
    public bool UnlockedByDefault;
    public bool IsBoss;
    public bool IsStone;
    public LocationItem Location;
    public UniqueRoomItem UnlockRoom;

    public List<MissionGroupEntry> Variants;

    /// <summary>
    /// Linear search returning the first entry with a matching VariantId, or null when none
    /// matches.
    /// </summary>
    public MissionGroupEntry GetVariant (int varId)
    {
        foreach (var entry in Variants)
        {
            if (entry.VariantId == varId)
            {
                return entry;
            }
        }

        return null;
    }
}



[Serializable]
public class MissionGroupEntry
{
    public int         VariantId;
    public EnemyItem   Enemy;
    public ChestItem   Chest;
}
