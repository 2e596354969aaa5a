using System.Collections.Generic;
using System.Linq;

[System.Serializable]
public class StoragePriceTableResource: BaseResource {
    /// <summary>
    /// Список записей
    /// </summary>
    public List<StoragePriceTableItem.StorageEntry> entries;

    /// <summary>
    /// OrderBy is stable, so entries with equal totalSpace keep the item's order.
    /// </summary>
    public StoragePriceTableResource(StoragePriceTableItem res) : base(res) {
        // Ура, мне не надо будет по ходу сортировать этот массив в игре, ура
        entries = res.entries.OrderBy(e => e.totalSpace).ToList();
    }
}
