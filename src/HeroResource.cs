/*
 * Hero training data copied from a HeroItem: the training time and the resources needed to train.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

public class HeroResource : BaseResource {

  public int trainTime;
  public List<ResourceAmount> resourcesToTrain;

  public HeroResource(HeroItem res) : base(res) {
    trainTime = res.TrainTime;
    resourcesToTrain = res.ResourcesToTrain;
  }
}
