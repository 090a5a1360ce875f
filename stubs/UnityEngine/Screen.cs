// Stand-in for UnityEngine.Screen: size and dpi set by the start or a test.
namespace UnityEngine
{
    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen
    {
        public static int width = 1080;
        public static int height = 1920;
        public static float dpi = 440f;
        public static int sleepTimeout = SleepTimeout.SystemSetting;
    }
}
