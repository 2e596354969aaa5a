/*
 * Enemy definition listing the army and resources it requires, its cooldown and completion times,
 * the experience it gives and its sounds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Map/Enemy")]
public class EnemyItem : IdentifiableScriptable
{
    public GameObject UIPrefab;
    public Sprite WindowBigSprite;

    public List<HeroAmount> RequiredArmy           = new List<HeroAmount>();
    public List<ResourceAmount> RequiredResources  = new List<ResourceAmount>();
    public int CooldownTime                        = 60;
    public int CompleteTime                        = 5 * 60;
    public long Exp                                = 0;
    public AudioClip[] Sounds;

    /// <summary>
    /// Returns null when there are no sounds; Random.Range with int bounds excludes the upper
    /// bound, so the index always stays inside the array.
    /// </summary>
    public AudioClip GetRandomSound ()
    {
        if (Sounds.Length == 0)
        {
            return null;
        }

        return Sounds[UnityEngine.Random.Range(0,Sounds.Length)];
    }
}
