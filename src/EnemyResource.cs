/*
 * Snapshot of an enemy copied from an EnemyItem: the heroes and resources it requires, its
 * cooldown and completion times, and its experience value.
 */
using System.Collections.Generic;

public class EnemyResource : BaseResource {

  public List<HeroAmount> requiredArmy;
  public List<ResourceAmount> requiredResources;
  public int cooldownTime;
  public int completeTime;
  public long exp;

  public EnemyResource(EnemyItem res) : base(res) {
    requiredArmy = res.RequiredArmy;
    requiredResources = res.RequiredResources;
    cooldownTime = res.CooldownTime;
    completeTime = res.CompleteTime;
    exp = res.Exp;
  }
}
