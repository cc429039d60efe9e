using UnityEngine;

namespace Goth
{
    /// <summary>
    /// Helpers for colours, callable as extension methods or statically.
    /// </summary>
    public static class ColourUtils
    {
        /// <summary>
        /// A new colour with the same red, green, blue and alpha, to keep as a start or end value
        /// that later changes to the original do not touch.
        /// </summary>
        public static Color Copy(this Color colour)
        {
            return new Color(colour.r, colour.g, colour.b, colour.a);
        }
    }
}
