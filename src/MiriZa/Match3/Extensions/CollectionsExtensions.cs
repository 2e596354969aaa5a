/*
 * Dictionary helpers. GetOrUpdate calls the factory only when the key is missing, stores the
 * result and returns the stored value. GetOrDefault falls back to a default without inserting
 * anything.
 */
using System;
using System.Collections.Generic;

namespace MiriZa.Match3.Extensions
{
    public static class CollectionsExtensions
    {
        public static V GetOrUpdate<K, V>(this IDictionary<K, V> dict, K key, Func<V> def)
        {
            if (!dict.ContainsKey(key))
            {
                dict.Add(key, def());
            }

            return dict[key];
        }

        public static bool IsEmpty<K, V>(this IDictionary<K, V> dict)
        {
            return dict.Count == 0;
        }

        public static V GetOrDefault<K, V>(this IDictionary<K, V> dict, K key, V def = default)
        {
            return dict.ContainsKey(key) ? dict[key] : def;
        }
    }
}
