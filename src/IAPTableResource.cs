/*
 * Table of in-app purchase products, each with a product id, consumable and enabled flags, and a
 * list of currency amounts. Newtonsoft.Json can rebuild it from saved fields, or it can be built
 * from an IAPTableItem. GetCurrencyAmount then looks up one amount of a product by its position in
 * that list.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

[System.Serializable]
public class IAPTableResource : BaseResource {

    [System.Serializable]
    public class IAPItemResource {

        public string productId;
        public bool consumable;
        public bool enabled;
        public List<CurrencyAmount> currencies;
    }
    public List<IAPItemResource> items;
    [JsonConstructor]
    public IAPTableResource(List<IAPItemResource> items, string guid, string prefabName) : base(guid, prefabName) {
        this.items = items;
    }
    public IAPTableResource(IAPTableItem table) : base(table) {
        items = table.Items.Select(i => new IAPItemResource
            {
                productId = i.ProductId,
                consumable = i.Consumable,
                enabled = i.Enabled,
                currencies = i.Currencies
            })
            .ToList();
    }

    /// <summary>
    /// Returns the currency at index for the first item whose productId matches. It returns
    /// CurrencyAmount.Empty when no item matches or when index is past the end; for example, with 2
    /// currencies, index 2 gives Empty because 2 - 1 &lt; 2.
    /// </summary>
    public CurrencyAmount GetCurrencyAmount(string productId, int index) {
        foreach (var item in items) {
            if (item.productId == productId) {
                if (item.currencies.Count - 1 < index) {
                    return CurrencyAmount.Empty;
                }
                return item.currencies[index];
            }
        }
        return CurrencyAmount.Empty;
    }

    /// <summary>
    /// Fixed id of the IAP table meta record, returned as written.
    /// </summary>
    public static string GetMetaGuid() {
        return "cfeb4f9231c94d2e951cf7c7fe9d0a33";
    }
}
