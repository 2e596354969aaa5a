/*
 * Builds a random outfit for one character class, as a map from Spine slot name to attachment
 * name. Each part of the matching class writes its random pick into the shared map. The item
 * mapping then adds slots for the inventory items, and it can overwrite earlier picks in the same
 * slot.
 */
using System.Collections.Generic;
using UnityEngine;
using Spine.Unity;
using LastHero;

[CreateAssetMenu(menuName = "Character/Constructor")]
public class CharacterConstructor : ScriptableObject
{
    [System.Serializable]
    public class ClassStruct
    {
        [HideInInspector]
        public string Name;
        public CharacterClassType Type;
        public CharacterPart[] Parts;
    }

    public OutfitItemMapping ItemMapping;

    public List<ClassStruct> Classes = new List<ClassStruct>();

    public Dictionary<string, string> GenerateRandomOfType(CharacterClassType type, List<string> characterInventory = null)
    {
        Dictionary<string, string> outfit = new Dictionary<string, string>();

        foreach (var c in Classes)
        {
            if (c.Type != type)
                continue;
            foreach (var p in c.Parts)
            {
                p.PopulateWithRandom(ref outfit);
            }
            // Only the first entry with a matching Type is used. If no entry matches, the outfit
            // stays empty unless inventory items add to it.
            break;
        }
        
        if (characterInventory != null)
        {
            ItemMapping.GenerateForInventory(characterInventory, ref outfit);
        }
        
        return outfit;
    }

    void OnValidate()
    {
        foreach (var c in Classes)
        {
            // Keeps each entry's hidden Name equal to its Type, so the inspector list shows the
            // class name.
            c.Name = c.Type.ToString();
        }
    }
}
