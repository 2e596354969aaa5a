/*
 * Workbench room asset that produces resources and gold, and can be overwritten from a
 * WorkbenchResource record.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Craft/Workbench")]
public class WorkbenchItem : BaseRoomPlaceableItem, DatabaseItems.IRefreshableItem<WorkbenchResource> {
  public List<ResourceItem> Production;

  [Range(0.001f, 10f)] public float GoldProduceSpeed = 1f;

  public int GoldCapacity = 300;

  public List<ResourceItem> GetRawMaterials() {
    List<ResourceItem> result = new List<ResourceItem>();


    // Collects the ingredients of every product the workbench makes.
    foreach (var production in Production) {
      foreach (var ress in production.ResourceRecipe.resources) {
        // Each raw material is kept once, in first-seen order, even when several products use it.
        if (!result.Contains(ress.resource)) {
          result.Add(ress.resource);
        }
      }
    }

    return result;
  }

  /// <summary>
  /// Overwrites price, level, gold settings and production from the resource; the Range attribute
  /// limits only inspector edits, not this assignment.
  /// </summary>
  public void Refresh(WorkbenchResource resource) {
    Price = resource.price;
    Level = resource.level;
    GoldCapacity = resource.goldCapacity;
    GoldProduceSpeed = resource.goldProduceSpeed;
    Production = resource.production;
  }
}
