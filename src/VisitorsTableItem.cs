/*
 * Holds visitor table rows: timings, a mood condition, a currency reward, a chance value and
 * resource variations, each pairing an item count condition with a resource item.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Formula/Visitors table")]
public class VisitorsTableItem : IdentifiableScriptable {
  public List<VisitorTableEntry> Entries;
}

[Serializable]
public class VisitorTableEntry {
  public int index;
  public int activeTime;
  public int cooldownTime;
  public int currencyMoodCondition = 0;
  public CurrencyReward currencyReward;
  public int chanceWithItem = 0;
  public List<VisitorTableEntryResource> resourceVariations;
}

[Serializable]
public class VisitorTableEntryResource {
  public int itemCountCondition = 0;
  public ResourceItem resourceId;
}
