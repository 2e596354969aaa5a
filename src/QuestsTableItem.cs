/*
 * Holds quest definitions as serialized rows, each giving the provider, quest type, subtype text,
 * target amount, currency rewards and cooldown.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

[CreateAssetMenuAttribute(menuName = "Formula/Quests table")]
public class QuestsTableItem : IdentifiableScriptable {
  public List<QuestsTableEntry> Entries;
}

[Serializable]
public class QuestsTableEntry {
  public int questId;
  public QuestProviderType provider;
  public QuestType questType;
  public string subType;
  public int targetAmount;
  public List<CurrencyAmount> reward;
  public int cooldown;
}
