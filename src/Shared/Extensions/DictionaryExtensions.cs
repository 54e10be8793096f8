/*
 * Looks up a key and returns default(TValue), which is null for reference types, when the key is
 * absent, instead of throwing.
 */
using System.Collections.Generic;

namespace Paprika.Shared.Extensions
{
    public static class DictionaryExtensions
    {
        public static TValue Get<TKey, TValue> (this IDictionary<TKey, TValue> dictionary, TKey key)
        {
            dictionary.TryGetValue (key, out var value);
            return value;
        }
    }
}
