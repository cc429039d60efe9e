using System;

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
            return array != null && Array.IndexOf(array, value) >= 0;
        }
    }
}
