/*
 * Describes a craftable resource with its recipe and experience value, and derives a gold price
 * from its ingredient prices and production time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Craft/Resource")]
public class ResourceItem : PricableItem {
  [Serializable]
  public class Recipe {
    public List<ResourceAmount> resources;
    public int productionTime = 10;
  }

  public Recipe ResourceRecipe;
  public long Exp;

  public CurrencyAmount CalculatedPrice;
  public bool IsBasic = true;

  public int CalculatedLevel = 1;

  public void RecalculatePrice() {
    long recipeAmount = 0;
    foreach (var rs in ResourceRecipe.resources) {
      // Reads each ingredient's CalculatedPrice, so ingredients must be recalculated before the
      // resources made from them.
      recipeAmount += rs.resource.CalculatedPrice.amount * rs.amount;
    }

    // Production time costs 300 per 3600 units; a time of 360 with ingredients worth 70 gives 30 +
    // 70 = 100, then 100 × 1.1 rounds up to 110.
    int gold = Mathf.CeilToInt(ResourceRecipe.productionTime / 3600f * 300 + recipeAmount);
    gold = Mathf.CeilToInt(gold * 1.1f);

    CalculatedPrice = new CurrencyAmount(Currency.GOLD, gold);
  }
}
