/*
 * Two visitor message shapes: a sale with donated currencies, the sold item and the visitor, and a
 * wallet collection with the visitor.
 */
using System.Collections.Generic;
using LastHero.Network.Data;

namespace Network.Data
{
	public class SellToVisitorData
	{
		public List<CurrencyAmount> currenciesDonated;
		public ItemData itemSold;
		public VisitorData visitor;
	}
	
	public class CollectVisitorData
	{
		public CurrencyAmount[] walletCollected;
		public VisitorData visitor;
	}
}
