/*
 * Formula resource that stores the item's currency as its ToString text and uses the same entries
 * array as the item.
 */
using System;
using UnityEngine;

[System.Serializable]
public class GameFormulaResource : BaseResource {
    public string currency;
    public FormulaEntry[] entries;

    public GameFormulaResource(GameFormula res) : base(res) {
        currency = res.Currency.ToString();
        entries = res.entries;
    }
}
