/*
 * Base record for the resource classes: a string id and a prefab name, either set directly or read
 * from a scriptable item's ResourceId and asset name.
 */
using System;
using UnityEngine;

[Serializable]
public class BaseResource {

  public string guid;
  public string prefabName;

  protected BaseResource() {}

  public BaseResource(string guid, string prefabName) {
    this.guid = guid;
    this.prefabName = prefabName;
  }

  public BaseResource(IdentifiableScriptable go) {
    guid = go.ResourceId;
    prefabName = go.name;
  }
}
