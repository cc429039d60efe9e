using UnityEngine;

namespace Goth
{
    /// <summary>
    /// Chance rolls on the engine's random generator (so Random.InitState makes them repeatable).
    /// </summary>
    public static class RandomUtils
    {
        /// <summary>
        /// True with the given probability, from 0 (never) to 1 (always); 0.25 succeeds one time
        /// in four. Values outside 0..1 are clamped.
        /// </summary>
        public static bool IsRandomSuccess(float probability)
        {
            if (probability <= 0f)
            {
                return false;
            }
            if (probability >= 1f)
            {
                return true;
            }
            return Random.value < probability;
        }
    }
}
