using UnityEngine;

namespace CoreFramework
{
    /// <summary>
    /// Screen shape and physical size conversions.
    /// </summary>
    public static class ScreenUtils
    {
        #region Constants
        private const float k_centimetersPerInch = 2.54f;
        /// <summary>
        /// Used when the device reports no dpi (Screen.dpi is 0 when it is unknown).
        /// </summary>
        private const float k_defaultDpi = 160f;
        #endregion

        #region Public Methods
        /// <summary>
        /// Width over height, so a 1920x1080 landscape screen gives about 1.778.
        /// </summary>
        public static float AspectRatio()
        {
            return (float)Screen.width / Mathf.Max(1, Screen.height);
        }

        public static float CentimetersToPixels(float centimeters)
        {
            return centimeters / k_centimetersPerInch * GetDpi();
        }

        public static float PixelsToCentimerers(float pixels)
        {
            return pixels / GetDpi() * k_centimetersPerInch;
        }

        /// <summary>
        /// The smallest orthographic size (half the visible height in world units) that shows the
        /// whole area at the current aspect ratio. At 16:9 an 18x12 area needs 6, as its height
        /// decides; a 32x9 area needs 9, as its width does.
        /// </summary>
        public static float GetMinOrthoSize(Vector2 physicalSize)
        {
            float sizeForHeight = physicalSize.y * 0.5f;
            float sizeForWidth = physicalSize.x * 0.5f / AspectRatio();
            return Mathf.Max(sizeForHeight, sizeForWidth);
        }
        #endregion

        #region Private Methods
        private static float GetDpi()
        {
            float dpi = Screen.dpi;
            return dpi > 0f ? dpi : k_defaultDpi;
        }
        #endregion
    }
}
