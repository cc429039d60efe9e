using System.Collections.Generic;

namespace CoreFramework
{
    /// <summary>
    /// Helpers for plain arrays.
    /// </summary>
    public static class ArrayUtils
    {
        /// <summary>
        /// Compares with the type's default equality; a null array contains nothing.
        /// </summary>
        public static bool Contains<T>(T[] array, T value)
        {
            bool contains = false;
            if (array != null)
            {
                EqualityComparer<T> comparer = EqualityComparer<T>.Default;
                for (int i = 0; i < array.Length; ++i)
                {
                    if (comparer.Equals(array[i], value))
                    {
                        contains = true;
                        break;
                    }
                }
            }
            return contains;
        }
    }
}
