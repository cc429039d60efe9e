using System;
using System.Collections.Generic;
using CoreFramework.Json;

namespace Goth
{
    /// <summary>
    /// Helpers for lists and JSON-style dictionaries, callable as extension methods or
    /// statically. Random picks use the engine's random generator, so Random.InitState makes them
    /// repeatable.
    /// </summary>
    public static class CollectionUtils
    {
        #region Lists
        /// <summary>
        /// True when the collection is null or holds nothing.
        /// </summary>
        public static bool IsNullOrEmpty<T>(this ICollection<T> collection)
        {
            return collection == null || collection.Count == 0;
        }

        /// <summary>
        /// The first item, or the type's default (null for objects) when the list is null or
        /// empty.
        /// </summary>
        public static T GetFirst<T>(this IList<T> list)
        {
            if (list == null || list.Count == 0)
            {
                return default(T);
            }
            return list[0];
        }

        /// <summary>
        /// An item picked uniformly at random, or the type's default (null for objects) when the
        /// list is null or empty.
        /// </summary>
        public static T GetRandom<T>(this IList<T> list)
        {
            if (list == null || list.Count == 0)
            {
                return default(T);
            }
            return list[UnityEngine.Random.Range(0, list.Count)];
        }

        /// <summary>
        /// Adds the item unless the list already holds an equal one; true when it was added.
        /// </summary>
        public static bool AddUnique<T>(this List<T> list, T item)
        {
            if (list.Contains(item))
            {
                return false;
            }
            list.Add(item);
            return true;
        }

        /// <summary>
        /// Draws up to count different items, each draw picking among the items not yet drawn
        /// with probability proportional to its weight; for example weights 1 and 3 give 25% and
        /// 75% on one draw. weight(item, index) is asked once per item, index being the item's
        /// position in the list. Items weighing zero or less are never drawn, so fewer than count
        /// items (none at all when every weight is zero) come back when too few weigh anything.
        /// The result is in draw order.
        /// </summary>
        public static List<T> GetWeightedRandomItemsFromList<T>(this List<T> list, int count, Func<T, int, float> weight)
        {
            List<T> result = new List<T>();
            if (list == null || count <= 0)
            {
                return result;
            }

            // The items still in the draw and their weights, side by side.
            List<T> candidates = new List<T>(list.Count);
            List<float> weights = new List<float>(list.Count);
            for (int i = 0; i < list.Count; ++i)
            {
                float itemWeight = weight(list[i], i);
                if (itemWeight > 0f)
                {
                    candidates.Add(list[i]);
                    weights.Add(itemWeight);
                }
            }

            while (result.Count < count && candidates.Count > 0)
            {
                float totalWeight = 0f;
                for (int i = 0; i < weights.Count; ++i)
                {
                    totalWeight += weights[i];
                }
                float roll = UnityEngine.Random.value * totalWeight;

                // The roll can reach the total itself (Random.value includes 1), and rounding can
                // leave it just past the last running sum, so the last candidate is the fallback.
                int picked = candidates.Count - 1;
                float runningWeight = 0f;
                for (int i = 0; i < candidates.Count; ++i)
                {
                    runningWeight += weights[i];
                    if (roll < runningWeight)
                    {
                        picked = i;
                        break;
                    }
                }

                result.Add(candidates[picked]);
                candidates.RemoveAt(picked);
                weights.RemoveAt(picked);
            }
            return result;
        }
        #endregion

        #region Dictionaries
        /// <summary>
        /// The number under the key as a float (JSON numbers and numeric text are accepted; see
        /// JsonWrapper.AsFloat). A missing key is logged as an error and gives 0.
        /// </summary>
        public static float GetFloat(this Dictionary<string, object> dictionary, string key)
        {
            return dictionary.GetValueOrAssert(key).AsFloat();
        }
        #endregion
    }
}
