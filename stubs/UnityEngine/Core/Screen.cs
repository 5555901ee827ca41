// Stand-in for Unity's UnityEngine.Screen (engine stand-in): a fixed-size screen that shows nothing.
namespace UnityEngine
{
    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    public static class Screen
    {
        public static Resolution currentResolution => new Resolution { width = width, height = height };

        /// <summary>
        /// Always 1920 by 1080, unlike Unity.
        /// </summary>
        public static int width => 1920;

        public static int height => 1080;

        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }
}
