/*
 * Maps each product enum to its store id string, split into consumable and non-consumable tables;
 * GetProductId searches the consumable table first, so CrystalsSome yields
 * "lasthero.crystals.some".
 */
using System.Collections.Generic;

namespace IAP
{
	public static class MyIAPConstants
	{

		public static readonly Dictionary<MyIAPProduct, string> NonConsumableProducts = new Dictionary<MyIAPProduct, string>()
		{
        };

        public static readonly Dictionary<MyIAPProduct, string> ConsumableProducts = new Dictionary<MyIAPProduct, string>()
		{
            { MyIAPProduct.CrystalsFew,       "lasthero.crystals.few" },
            { MyIAPProduct.CrystalsSome,       "lasthero.crystals.some" },
            { MyIAPProduct.CrystalsMedium,     "lasthero.crystals.medium" },
            { MyIAPProduct.CrystalsMany,       "lasthero.crystals.many" },
        };

		public static string GetProductId( MyIAPProduct productEnum )
		{
		    // A product in neither table makes the second indexer throw KeyNotFoundException; the
		    // non-consumable table is empty, so only the four crystal packs resolve.
		    return ConsumableProducts.ContainsKey(productEnum) ? ConsumableProducts[productEnum] : NonConsumableProducts[productEnum];
		}

	}
}
