/*
 * Generates a random hero outfit as a slot-to-attachment map. Basic parts are applied first when
 * requested, then hero parts, so a hero part that writes the same slot replaces the basic pick.
 */
using System.Collections.Generic;
using UnityEngine;
using Spine.Unity;
using LastHero;

[CreateAssetMenu(menuName = "Character/HeroConstructor")]
public class HeroOutfit : ScriptableObject
{
    public CharacterPart[] BasicParts;
    public CharacterPart[] HeroParts;

    public Dictionary<string, string> GenerateRandom(bool includeBaseLayer)
    {
        Dictionary<string, string> outfit = new Dictionary<string, string>();

        if (includeBaseLayer)
        {
            foreach (var p in BasicParts)
            {
                p.PopulateWithRandom(ref outfit);
            }
        }

        foreach (var p in HeroParts)
        {
            p.PopulateWithRandom(ref outfit);
        }

        return outfit;
    }
}
