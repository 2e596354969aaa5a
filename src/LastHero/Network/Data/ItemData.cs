/*
 * Holds an item's resource id, amount and parameter map, and combines two items by building a new
 * one from their amounts, leaving both inputs unchanged.
 */
using System;
using System.Collections.Generic;

namespace LastHero.Network.Data
{
    public class ItemData
    {
        public string resourceId;
        public long amount;
        
        public Dictionary<string, string> parameters;

        public static Dictionary<string, string> ItemMap = new Dictionary<string, string>
        {
            {"item", "true"}
        };

        /// <summary>
        /// Sums the amounts into a new item that keeps this item's resourceId and takes the
        /// argument's parameters dictionary by reference.
        /// </summary>
        public ItemData Add(ItemData item)
        {
            return new ItemData
            {
                resourceId = resourceId,
                amount = amount + item.amount,
                parameters = item.parameters
            };
        }

        /// <summary>
        /// Clamps at zero, so 5 minus 8 gives 0 rather than -3; parameters again come from the
        /// argument.
        /// </summary>
        public ItemData Subtract(ItemData item)
        {
            return new ItemData
            {
                resourceId = resourceId,
                amount = Math.Max(0, amount - item.amount),
                parameters = item.parameters
            };
        }
    }
}
