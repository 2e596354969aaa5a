/*
 * Resource reward range with a chance out of 100, defaulting to a sure drop.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

[Serializable]
public class ResourceReward
{
    public ResourceItem resource;
    public int min;
    public int chance = 100;
    public int max;

    public ResourceReward()
    {
    }

    /// <summary>
    /// Newtonsoft.Json uses this when deserializing; the resource id string is resolved to an asset
    /// through UniformItemDatabase instead of being stored.
    /// </summary>
    [JsonConstructor]
    public ResourceReward(string resource, int min, int max, int chance)
    {
        this.resource   = UniformItemDatabase.GetResource(resource);
        this.min        = min;
        this.max        = max;
        this.chance     = chance;
    }
}
