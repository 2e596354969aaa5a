/*
 * Serializable server form of a RoomPriceTableItem, carrying its entries on top of BaseResource.
 */
using System.Collections.Generic;

[System.Serializable]
public class RoomPriceTableResource: BaseResource {

    /// <summary>
    /// Список записей
    /// </summary>
    public List<RoomPriceTableItem.RoomEntry> entries;

    public RoomPriceTableResource(RoomPriceTableItem res) : base(res) {
        entries = res.entries;
    }
}
