/*
 * One currency reward range with a chance out of 100, defaulting to a sure drop.
 */
using System;
using UnityEngine;

[Serializable]
public class CurrencyReward
{
    public Currency name;
    public long min;
    public int chance = 100;
    public long max;
}
