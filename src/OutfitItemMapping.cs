/*
 * Maps resource items to the character part that dresses them. On first use, both public methods
 * fill a lookup keyed by resource id from Map. The mapped part then writes its random picks into
 * an outfit map. GenerateForInventory adds to the caller's outfit for every inventory id, while
 * GetOutfitForItem returns a new map for one item.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Character/Outfit Mapping")]
public class OutfitItemMapping : ScriptableObject
{
    [System.Serializable]
    public class OutfitPair
    {
        [HideInInspector]
        public string Name;
        public ResourceItem Item;
        public CharacterPart Part;
    }
    public List<OutfitPair> Map = new List<OutfitPair>();

    private Dictionary<string, OutfitPair> cache = new Dictionary<string, OutfitPair>();

    private void OnValidate()
    {
        foreach (var i in Map)
        {
            // Keeps each pair's hidden Name in step with its item, so inspector entries are
            // labelled.
            i.Name = i.Item.ToString();
        }
    }

    public void GenerateForInventory(List<string> characterInventory, ref Dictionary<string, string> outfit)
    {
        // The cache is filled only while it is empty, so pairs added to Map afterwards are not
        // picked up. If two pairs share a resource id, the later one wins.
        if (cache.IsEmpty())
        {
            foreach(var pair in Map)
            {
                cache[pair.Item.ResourceId] = pair;
            }
        }

        foreach (var i in characterInventory)
        {
            // Ids without a mapped pair give null and add nothing to the outfit.
            var pair = cache.GetOrDefault(i);
            Debug.LogWarning(i + " " + cache.Count + " pair: " + pair);
            if (pair != null)
            {
                pair.Part.PopulateWithRandom(ref outfit);
            }
        }
    }

    public Dictionary<string, string> GetOutfitForItem(string resourceId)
    {
        if (cache.IsEmpty())
        {
            foreach (var mapPair in Map)
            {
                cache[mapPair.Item.ResourceId] = mapPair;
            }
        }

        var outfit = new Dictionary<string, string>();
        var pair = cache.GetOrDefault(resourceId);
        if (pair != null)
        {
            pair.Part.PopulateWithRandom(ref outfit);
        }
        // An unmapped id gives an empty map, so EquipItem changes no slots.
        return outfit;
    }
}
