// Stand-in for the Unity engine (UnityEngine): Screen, a fixed description of a phone screen in landscape.
namespace UnityEngine
{
    /// <summary>No display exists: the values are fixed (a 1920x1080 landscape phone).</summary>
    public static class Screen
    {
        public static int width { get; } = 1920;
        public static int height { get; } = 1080;
        public static float dpi { get; } = 401f;
    }
}
