// Stand-in for Unity's UnityEngine.Time: the clocks of the stand-in's engine loop. Each frame adds
// Time.captureDeltaTime (1/60 s unless set) to the game clocks; realtimeSinceStartup reads the real clock.
using System.Diagnostics;

namespace UnityEngine
{
    public class Time
    {
        private static readonly Stopwatch s_Clock = Stopwatch.StartNew();
        private static float s_CaptureDeltaTime = 1f / 60f;

        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float fixedTime { get; private set; }
        public static float fixedUnscaledTime { get; private set; }
        public static int frameCount { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedUnscaledDeltaTime => timeScale > 0f ? fixedDeltaTime / timeScale : fixedDeltaTime;
        public static bool inFixedTimeStep { get; internal set; }

        /// <summary>The step by which each frame advances the game clocks; 0 means the default of 1/60 s.</summary>
        public static float captureDeltaTime
        {
            get => s_CaptureDeltaTime;
            set => s_CaptureDeltaTime = value;
        }

        public static int captureFramerate
        {
            get => s_CaptureDeltaTime > 0f ? (int)System.Math.Round(1f / s_CaptureDeltaTime) : 0;
            set => s_CaptureDeltaTime = value > 0 ? 1f / value : 0f;
        }

        public static float realtimeSinceStartup => (float)s_Clock.Elapsed.TotalSeconds;

        public static double realtimeSinceStartupAsDouble => s_Clock.Elapsed.TotalSeconds;

        /// <summary>
        /// When captureDeltaTime is 0, each frame still steps 1/60 s in this stub, whereas Unity
        /// then steps by the real time between frames.
        /// </summary>
        private static float Step => s_CaptureDeltaTime > 0f ? s_CaptureDeltaTime : 1f / 60f;

        internal static void Reset(bool realtime)
        {
            time = unscaledTime = fixedTime = fixedUnscaledTime = 0f;
            deltaTime = unscaledDeltaTime = 0f;
            frameCount = 0;
            if (realtime) s_Clock.Restart();
        }

        internal static void Advance()
        {
            float step = Step;
            unscaledDeltaTime = step;
            deltaTime = step * timeScale;
            unscaledTime += step;
            time += deltaTime;
        }

        internal static void AdvanceFrame() => frameCount++;

        internal static void SetFixed(float newFixedTime)
        {
            float step = newFixedTime - fixedTime;
            fixedTime = newFixedTime;
            fixedUnscaledTime += timeScale > 0f ? step / timeScale : step;
        }
    }
}
