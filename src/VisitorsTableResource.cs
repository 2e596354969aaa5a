/*
 * Serializable server form of a VisitorsTableItem, carrying its visitor table entries on top of
 * BaseResource.
 */
using System.Collections.Generic;

[System.Serializable]
public class VisitorsTableResource : BaseResource {
    /// <summary>
    /// Список записей
    /// </summary>
    public List<VisitorTableEntry> entries;

    public VisitorsTableResource(VisitorsTableItem res) : base(res) {
        entries = res.Entries;
    }
}
