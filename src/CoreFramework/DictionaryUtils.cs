using System.Collections.Generic;
using UnityEngine;

namespace CoreFramework
{
    /// <summary>
    /// Dictionary helpers, callable as extension methods or statically.
    ///
    /// .NET has its own GetValueOrDefault extensions on IReadOnlyDictionary; where both are in
    /// scope these win, because they take the Dictionary itself.
    /// </summary>
    public static class DictionaryUtils
    {
        /// <summary>
        /// The value under the key, or defaultValue when the key is missing.
        /// </summary>
        public static V GetValueOrDefault<K, V>(this Dictionary<K, V> dictionary, K key, V defaultValue)
        {
            V value;
            if (dictionary != null && key != null && dictionary.TryGetValue(key, out value))
            {
                return value;
            }
            return defaultValue;
        }

        /// <summary>
        /// The value under the key, or default(V) when the key is missing.
        /// </summary>
        public static V GetValueOrDefault<K, V>(this Dictionary<K, V> dictionary, K key)
        {
            return GetValueOrDefault(dictionary, key, default(V));
        }

        /// <summary>
        /// Adds the key, or replaces its value when it is already there.
        /// </summary>
        public static void AddOrUpdate<K, V>(this Dictionary<K, V> dictionary, K key, V value)
        {
            dictionary[key] = value;
        }

        /// <summary>
        /// The value under a key that must be there. A missing key is logged as an error and gives
        /// default(V).
        /// </summary>
        public static V GetValueOrAssert<K, V>(this Dictionary<K, V> dictionary, K key)
        {
            V value;
            if (dictionary != null && key != null && dictionary.TryGetValue(key, out value))
            {
                return value;
            }

            Debug.LogErrorFormat("DictionaryUtils: required key '{0}' is missing", key);
            return default(V);
        }

        /// <summary>
        /// Removes the key if it is there. True when something was removed.
        /// </summary>
        public static bool RemoveIfContained<K, V>(this Dictionary<K, V> dictionary, K key)
        {
            if (dictionary != null && key != null && dictionary.ContainsKey(key))
            {
                return dictionary.Remove(key);
            }
            return false;
        }
    }
}
