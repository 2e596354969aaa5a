/*
 * Serializable server form of a WorkersPriceTableItem, carrying its worker price entries on top of
 * BaseResource.
 */
using System.Collections.Generic;

[System.Serializable]
public class WorkersPriceTableResource: BaseResource {
    /// <summary>
    /// Список записей
    /// </summary>
    public List<WorkersPriceTableItem.WorkerEntry> entries;

    public WorkersPriceTableResource(WorkersPriceTableItem res) : base(res) {
        entries = res.entries;
    }
}
