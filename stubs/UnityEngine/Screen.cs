// Part of the stand-in for the Unity engine: the screen (a size only; nothing is shown).
namespace UnityEngine
{
    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1280;
        public static int height { get; private set; } = 768;
        public static bool fullScreen { get; set; }
        public static bool showCursor { set { } }

        // The desktop's resolution.
        public static Resolution currentResolution
        {
            get { return new Resolution { width = 1920, height = 1080 }; }
        }

        public static void SetResolution(int newWidth, int newHeight, bool full)
        {
            width = newWidth;
            height = newHeight;
            fullScreen = full;
        }
    }
}
