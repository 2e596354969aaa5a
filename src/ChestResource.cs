/*
 * Describes a chest: its resource and currency rewards, the minimum and maximum number of resource
 * items, its level and its price. One constructor lets Newtonsoft.Json rebuild it from saved
 * fields, and the other copies the same fields from a ChestItem.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

[System.Serializable]
public class ChestResource : PricableResource {

  /// <summary>
  /// Json.NET calls this constructor and matches its parameters to the saved fields by name;
  /// prefabName is not set here.
  /// </summary>
  [JsonConstructor]
  public ChestResource(
    List<ResourceReward> rewardResources,
    List<CurrencyReward> rewardCurrency,
    int minResourceItems,
    int maxResourceItems,
    int level,
    CurrencyAmount price,
    string guid) {

    this.rewardResources = rewardResources;
    this.rewardCurrency = rewardCurrency;
    this.minResourceItems = minResourceItems;
    this.maxResourceItems = maxResourceItems;
    this.level = level;
    this.price = price;
    this.guid = guid;
  }

  public List<ResourceReward> rewardResources;
  public List<CurrencyReward> rewardCurrency;
  public int minResourceItems;
  public int maxResourceItems;
  public int level;

  public ChestResource(ChestItem res) : base(res) {
    rewardResources = res.RewardResources;
    rewardCurrency = res.RewardCurrency;
    maxResourceItems = res.MaxResourceItems;
    minResourceItems = res.MinResourceItems;
    level = res.Level;
  }

  /// <summary>
  /// Fixed id of the chest meta record, returned as written.
  /// </summary>
  public static string GetMetaGuid() {

    return "546a61976b4f42f1b01433baaa2e3b9c";
  }
}
