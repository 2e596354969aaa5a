/*
 * Lists in-app purchase entries, each linking a product and product id to the currencies it
 * grants, with a consumable flag and an enabled flag that is on by default.
 */
using System;
using System.Collections.Generic;
using IAP;
using UnityEngine;

[CreateAssetMenu(menuName = "IAP/IAP items table")]
public class IAPTableItem : IdentifiableScriptable {
  [Serializable]
  public class IAPItem {
    [HideInInspector]
    public string Name;
    public MyIAPProduct Product;
    public string ProductId;
    public bool Consumable;
    public bool Enabled = true;
    public List<CurrencyAmount> Currencies;
  }

  public List<IAPItem> Items;
}
