// Stand-in for Unity's UnityEngine.SystemInfo: facts about the machine the stand-in runs on.
namespace UnityEngine
{
    public sealed class SystemInfo
    {
        /// <summary>The largest texture side the stand-in accepts (no graphics device: a fixed limit of its own Texture2D).</summary>
        public static int maxTextureSize => 16384;
        public static string operatingSystem => System.Runtime.InteropServices.RuntimeInformation.OSDescription;
        public static int processorCount => System.Environment.ProcessorCount;
        public static string deviceName => System.Environment.MachineName;
    }
}
