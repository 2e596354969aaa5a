/*
 * Serializable pair of a hero asset and a count, used for army requirements.
 */
using System;

[Serializable]
public class HeroAmount
{
    public HeroItem hero;
    public int      amount;
}
