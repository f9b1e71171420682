// Stand-in for Unity's UnityEngine.Screen: the size of the (virtual) screen in pixels, set by the host.
namespace UnityEngine
{
    public sealed class Screen
    {
        public static int width { get; set; } = 1920;

        public static int height { get; set; } = 1080;
    }
}
