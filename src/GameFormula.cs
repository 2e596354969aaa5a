/*
 * Turns a number of seconds into a currency amount by linear interpolation between table entries.
 * Inputs below the first entry or above the last entry are clamped to those entries, and the
 * result is rounded up.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Formula/GameFormula (Basic)")]
public class GameFormula : IdentifiableScriptable {
  public Currency Currency;
  public FormulaEntry[] entries;

  float Calc(int seconds) {
    if (seconds <= entries[0].input) {
      return entries[0].outputValue;
    }

    if (seconds >= entries[entries.Length - 1].input) {
      return entries[entries.Length - 1].outputValue;
    }

    // Finds the first entry whose input is at or above seconds, so entries must be sorted by
    // ascending input; with (0,10),(100,30) and 50 seconds the result is 10 + 20/100*50 = 20.
    int indexAfter = 1;
    for (; indexAfter < entries.Length; indexAfter++) {
      if (seconds <= entries[indexAfter].input) {
        break;
      }
    }

    int indexBefore = indexAfter - 1;

    var entryAfter = entries[indexAfter];
    var entryBefore = entries[indexBefore];

    return entryBefore.outputValue + ((float) entryAfter.outputValue - entryBefore.outputValue) / ((float) entryAfter.input - entryBefore.input) * ((float) seconds - entryBefore.input);
  }

  public CurrencyAmount CalcForCurrencyOutput(int seconds) {
    int result = Mathf.CeilToInt(Calc(seconds));
    return new CurrencyAmount(Currency, result);
  }
}
