/*
 * Serializable currency and amount pair whose scaling and subtraction operators keep the left
 * operand's currency.
 */
using System;
using UnityEngine;

[Serializable]
public struct CurrencyAmount
{
    public static readonly CurrencyAmount Empty = new CurrencyAmount(Currency.GOLD, 0);

    public Currency name;
    public long amount;

    public CurrencyAmount(Currency name, long amount)
    {
        this.name = name;
        this.amount = amount;
    }

    public static CurrencyAmount operator *(CurrencyAmount curr, float amount)
    {
        CurrencyAmount c = curr;
        // The product is computed as a float and rounded down, so 25 * 0.5f gives 12; very large
        // amounts can lose precision in the float.
        c.amount = (long)Math.Floor(c.amount * amount);
        return c;
    }

    /// <summary>
    /// Currencies are not compared: the result keeps the left currency, and the amount may go
    /// negative.
    /// </summary>
    public static CurrencyAmount operator -(CurrencyAmount curr, CurrencyAmount curr2)
    {
        CurrencyAmount c = curr;
        c.amount = c.amount - curr2.amount;
        return c;
    }
    
    public override string ToString()
    {
        return "CurrencyAmount [name: " + name +", amount: "+amount+"]";
    }
}
