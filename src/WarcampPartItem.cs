/*
 * War camp part asset with a currency price, resource costs and the hero tied to it.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Warcamp/Part")]
public class WarcampPartItem : IdentifiableScriptable
{
    public CurrencyAmount Price;
    public List<ResourceAmount> ResourcePrice;
    public HeroItem Hero;
}
