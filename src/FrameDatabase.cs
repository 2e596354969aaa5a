/*
 * Keeps frames in left and right lists plus a combined id index that is built on first lookup.
 * GetFrame resolves a frame from either side by id, GetRandomFrame picks from one side's list, and
 * Clear empties both lists and drops the index.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;

[CreateAssetMenu(menuName = "DB/Frame Database")]
public class FrameDatabase : ScriptableObject {
  public List<FrameItem> left = new List<FrameItem>();

  public List<FrameItem> right = new List<FrameItem>();

  private Dictionary<string, FrameItem> allIndex;

  public FrameItem GetFrame(string uuid) {
    FillCache();
    if (allIndex.ContainsKey(uuid)) {
      return allIndex[uuid];
    }

    Debug.LogError("No frame id " + uuid + " found in database: " + name);
    return null;
  }

  public FrameItem GetRandomFrame(RoomFrameType type) {
    FillCache();
    if (allIndex.Count == 0) {
      return null;
    }

    // Any type other than Left reads the right list.
    var list = type == RoomFrameType.Left ? left : right;
    // The upper bound is excluded, so a list of 3 gives index 0, 1 or 2; an empty list is handled
    // by the null check below.
    var index = Random.Range(0, list.Count);
    return list.Count == 0 ? null : list[index];
  }

  private void FillCache() {
    if (allIndex != null) {
      return;
    }

    allIndex = new Dictionary<string, FrameItem>();

    // An id that appears twice, even across both lists, makes Add throw.
    left.ForEach(r => { allIndex.Add(r.ResourceId, r); });

    right.ForEach(r => { allIndex.Add(r.ResourceId, r); });
  }

  public void Clear() {
    left = new List<FrameItem>();
    right = new List<FrameItem>();
    allIndex = null;
  }
}
