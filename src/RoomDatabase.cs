/*
 * Looks up unique room assets by resource id or by room type. Each dictionary is filled from rooms
 * when it is queried while still empty. A null id falls back to the Simple room type, and an
 * unknown id or type logs an error and returns null.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;

[CreateAssetMenu(menuName = "DB/RoomDatabase")]
public class RoomDatabase : ScriptableObject {
  [SerializeField] public List<UniqueRoomItem> rooms = new List<UniqueRoomItem>();

  private Dictionary<string, UniqueRoomItem> uuidIndex = new Dictionary<string, UniqueRoomItem>();
  private Dictionary<RoomType, UniqueRoomItem> typeIndex = new Dictionary<RoomType, UniqueRoomItem>();

  public UniqueRoomItem GetRoomById(string uuid) {
    // An empty index counts as not yet filled, so with no rooms this check runs again on every
    // call.
    if (uuidIndex.Count == 0) {
      rooms.ForEach(r => { uuidIndex.Add(r.ResourceId, r); });
    }

    if (uuid == null) {
      return GetRoomByType(RoomType.Simple);
    }

    if (uuidIndex.ContainsKey(uuid)) {
      return uuidIndex[uuid];
    }

    Debug.LogError("No room id " + uuid + " found in database: " + name);
    return null;
  }
  
  public UniqueRoomItem GetRoomByType(RoomType type) {
    if (typeIndex.Count == 0) {
      // Each RoomType may appear only once, or Add throws.
      rooms.ForEach(r => { typeIndex.Add(r.RoomType, r); });
    }

    if (typeIndex.ContainsKey(type)) {
      return typeIndex[type];
    }

    Debug.LogError("No room type " + type + " found in database: " + name);
    return null;
  }

  public void OnValidate() {
    
  }
}
