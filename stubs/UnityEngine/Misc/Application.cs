// Stand-in for Unity's UnityEngine.Application: isEditor is false in the player and set true by the
// editor stand-in when it starts; isPlaying is true while the engine loop runs.
using System;

namespace UnityEngine
{
    public class Application
    {
        /// <summary>False in the player; the editor stand-in sets it when it starts.</summary>
        public static bool isEditor { get; internal set; }

        public static bool isPlaying { get; set; }

        public static RuntimePlatform platform
        {
            get
            {
                if (OperatingSystem.IsMacOS()) return isEditor ? RuntimePlatform.OSXEditor : RuntimePlatform.OSXPlayer;
                if (OperatingSystem.IsWindows()) return isEditor ? RuntimePlatform.WindowsEditor : RuntimePlatform.WindowsPlayer;
                return isEditor ? RuntimePlatform.LinuxEditor : RuntimePlatform.LinuxPlayer;
            }
        }

        public static event Action quitting;

        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        /// <summary>Raised for every message that Debug logs.</summary>
        public static event LogCallback logMessageReceived;

        internal static void RaiseLogMessage(string condition, string stackTrace, LogType type) => logMessageReceived?.Invoke(condition, stackTrace, type);

        internal static void RaiseQuitting() => quitting?.Invoke();

        /// <summary>Asks the engine loop to quit: OnApplicationQuit runs, and no frame runs after it.</summary>
        public static void Quit() => StandIn.Engine.Quit();
    }
}
