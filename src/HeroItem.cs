/*
 * Hero asset data: display order, outfit, small icon, training resources and a train time that
 * defaults to 60.
 */
using System.Collections.Generic;
using UnityEngine;


[CreateAssetMenu(menuName = "Craft/Hero")]
public class HeroItem : IdentifiableScriptable {
  public int Order;
  public HeroOutfit Outfit;

  public Sprite IconSmall;

  public List<ResourceAmount> ResourcesToTrain;
  public int TrainTime = 60;
}
