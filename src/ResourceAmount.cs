/*
 * Resource and count pair that turns into network ItemData, using the resource's id and
 * ItemData.ItemMap as parameters; resource must be set.
 */
using System;
using LastHero.Network.Data;

[Serializable]
public class ResourceAmount
{
    public ResourceItem resource;
    public int amount;
    
    public ItemData ToItemData()
    {
        return new ItemData()
        {
            resourceId = resource.ResourceId,
            amount = amount,
            parameters = ItemData.ItemMap
        };
    }
}
