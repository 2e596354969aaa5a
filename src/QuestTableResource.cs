/*
 * Quest table resource holding the list of quest entries from a QuestsTableItem.
 */
using System.Collections.Generic;

[System.Serializable]
public class QuestTableResource : BaseResource {

  public List<QuestsTableEntry> entries;

  public QuestTableResource(QuestsTableItem res) : base(res) {
    entries = res.Entries;
  }
}
