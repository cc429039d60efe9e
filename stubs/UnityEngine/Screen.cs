// Stand-in for the Unity engine (UnityEngine): Screen, a settable description of a phone screen in landscape.
namespace UnityEngine
{
    public enum ScreenOrientation
    {
        Portrait = 1,
        PortraitUpsideDown = 2,
        LandscapeLeft = 3,
        LandscapeRight = 4,
        AutoRotation = 5,
        Landscape = 3
    }

    /// <summary>No display exists: the values are fixed defaults (a 1920x1080 landscape phone)
    /// that a test may set.</summary>
    public static class Screen
    {
        static Screen()
        {
            Engine.ResetCompleted += ResetToDefaults;
        }

        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static float dpi { get; set; } = 401f;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;

        /// <summary>Puts back the defaults. Engine.Reset calls it.</summary>
        public static void ResetToDefaults()
        {
            width = 1920;
            height = 1080;
            dpi = 401f;
            orientation = ScreenOrientation.LandscapeLeft;
        }
    }
}
