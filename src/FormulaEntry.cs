/*
 * One input-to-output point of a formula table, both stored as long.
 */
using System;

[Serializable]
public class FormulaEntry {
  public long input;
  public long outputValue;
}
