/*
 * Updates chest items from a chest resource database, skipping any guid that Get cannot resolve.
 */
using UnityEngine;
using UnityEngine.Assertions;

[CreateAssetMenu(menuName = "DB/Chests Database")]
public class ChestsDatabase : BasicDatabase<ChestItem> {
  public void Refresh(ResourceDatabase<ChestResource> db) {
    foreach (var chest in db.database) {
      var chestItem = Get(chest.guid);
     
      if (chestItem == null) {
        continue;
      }

      chestItem.Refresh(chest);
    }
  }
}
