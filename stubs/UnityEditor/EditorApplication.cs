// Stand-in for Unity's UnityEditor.EditorApplication: the editor's update loop (update, delayCall),
// play mode and pause with their events, change notifications and menu items run by path.
using System;
using System.Collections.Generic;
using UnityEditor.StandIn;

namespace UnityEditor
{
    public enum PlayModeStateChange
    {
        EnteredEditMode,
        ExitingEditMode,
        EnteredPlayMode,
        ExitingPlayMode,
    }

    public enum PauseState
    {
        Paused,
        Unpaused,
    }

    public sealed class EditorApplication
    {
        public delegate void CallbackFunction();

        /// <summary>Called on every editor tick.</summary>
        public static CallbackFunction update;

        /// <summary>Called once on the next editor tick, then cleared.</summary>
        public static CallbackFunction delayCall;

        public static event Action hierarchyChanged;
        public static event Action projectChanged;
        public static event Action<PlayModeStateChange> playModeStateChanged;
        public static event Action<PauseState> pauseStateChanged;
        public static event Func<bool> wantsToQuit;
        public static event Action quitting;

        static bool s_IsPlaying;
        static bool s_IsPaused;

        public static bool isPlaying
        {
            get => s_IsPlaying;
            set
            {
                if (s_IsPlaying == value) return;
                if (value)
                {
                    playModeStateChanged?.Invoke(PlayModeStateChange.ExitingEditMode);
                    s_IsPlaying = true;
                    EngineBridge.SetPlaying(true);
                    playModeStateChanged?.Invoke(PlayModeStateChange.EnteredPlayMode);
                }
                else
                {
                    playModeStateChanged?.Invoke(PlayModeStateChange.ExitingPlayMode);
                    s_IsPlaying = false;
                    EngineBridge.SetPlaying(false);
                    if (s_IsPaused) isPaused = false;
                    playModeStateChanged?.Invoke(PlayModeStateChange.EnteredEditMode);
                }
            }
        }

        /// <summary>
        /// This only reflects the current state here; Unity also reports true while a switch into
        /// play mode is still pending.
        /// </summary>
        public static bool isPlayingOrWillChangePlaymode => s_IsPlaying;

        public static bool isPaused
        {
            get => s_IsPaused;
            set
            {
                if (s_IsPaused == value) return;
                s_IsPaused = value;
                pauseStateChanged?.Invoke(value ? PauseState.Paused : PauseState.Unpaused);
            }
        }

        /// <summary>
        /// This and isUpdating are fixed at false in this stub, while Unity reports true during
        /// script compilation or an asset database refresh.
        /// </summary>
        public static bool isCompiling => false;

        public static bool isUpdating => false;

        public static double timeSinceStartup => EditorHost.TimeSinceStartup;

        /// <summary>
        /// This gives the location of this assembly, not the path of the Unity editor executable as
        /// in Unity.
        /// </summary>
        public static string applicationPath => typeof(EditorApplication).Assembly.Location;

        public static string applicationContentsPath => System.IO.Path.GetDirectoryName(applicationPath);

        /// <summary>Runs one frame of the game while playing (Unity's QueuePlayerLoopUpdate).</summary>
        public static void QueuePlayerLoopUpdate()
        {
            s_QueuedPlayerLoop = true;
        }

        static bool s_QueuedPlayerLoop;

        public static void Step()
        {
            if (s_IsPlaying) EngineBridge.RunFrame();
        }

        /// <summary>
        /// The switch happens at once here, and playModeStateChanged is raised synchronously; Unity
        /// defers the change to a later editor update.
        /// </summary>
        public static void EnterPlaymode() => isPlaying = true;

        public static void ExitPlaymode() => isPlaying = false;

        public static bool ExecuteMenuItem(string menuItemPath) => Menus.Execute(menuItemPath);

        public static void RepaintProjectWindow() { }

        public static void RepaintHierarchyWindow() { }

        public static void DirtyHierarchyWindowSorting() { }

        /// <summary>
        /// returnValue is not passed on here, whereas Unity exits the process with it as the exit
        /// code.
        /// </summary>
        public static void Exit(int returnValue) => EditorHost.Quit();

        internal static void RaiseHierarchyChanged() => hierarchyChanged?.Invoke();

        internal static void RaiseProjectChanged() => projectChanged?.Invoke();

        internal static bool RaiseWantsToQuit()
        {
            var handlers = wantsToQuit;
            if (handlers == null) return true;
            foreach (Func<bool> handler in handlers.GetInvocationList())
                if (!handler()) return false;
            return true;
        }

        internal static void RaiseQuitting() => quitting?.Invoke();

        /// <summary>One editor tick: the delayed calls queued before it, then update.</summary>
        internal static void Tick()
        {
            var delayed = delayCall;
            delayCall = null;
            if (delayed != null)
            {
                foreach (CallbackFunction call in delayed.GetInvocationList())
                    Invoke(call);
            }
            var updates = update;
            if (updates != null)
            {
                foreach (CallbackFunction call in updates.GetInvocationList())
                    Invoke(call);
            }
            if (s_IsPlaying && (!s_IsPaused || s_QueuedPlayerLoop))
                EngineBridge.RunFrame();
            else if (!s_IsPlaying)
                EngineBridge.RunPendingContinuations();
            s_QueuedPlayerLoop = false;
        }

        static void Invoke(CallbackFunction call)
        {
            try { call(); }
            catch (Exception e) { UnityEngine.Debug.LogException(e); }
        }
    }
}
