/*
 * Location resource that adds the location index read from a LocationItem.
 */
using System;

[System.Serializable]
public class LocationResource : BaseResource {
  public int locationIndex;

  public LocationResource(LocationItem res) : base(res) {
    locationIndex = res.LocationIndex;
  }
}
