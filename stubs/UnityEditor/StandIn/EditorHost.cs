// Stand-in for the Unity editor's start-up and main loop: a host starts the editor on a project
// folder, ticks it, runs menu items, opens assets, lists the open windows, and saves and quits.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEditor.StandIn
{
    public static class EditorHost
    {
        static readonly Stopwatch s_Clock = new Stopwatch();

        /// <summary>The project folder (holding Assets/, Library/, UserSettings/ …), full path.</summary>
        public static string ProjectFolder { get; private set; }

        public static bool IsRunning { get; private set; }

        internal static double TimeSinceStartup => s_Clock.Elapsed.TotalSeconds;

        /// <summary>
        /// Starts the editor on a project folder: Application.isEditor becomes true, the asset files are
        /// read from the folder's Assets/, the editor assemblies (the entry assembly's references and
        /// those given) are loaded, and the [InitializeOnLoad] static constructors and
        /// [InitializeOnLoadMethod] methods run.
        /// </summary>
        public static void Start(string projectFolder, params Assembly[] editorAssemblies)
        {
            if (IsRunning) throw new InvalidOperationException("The editor is already running.");
            ProjectFolder = Path.GetFullPath(projectFolder ?? ".");
            Directory.CreateDirectory(Path.Combine(ProjectFolder, "Assets"));
            s_Clock.Restart();
            EngineBridge.StartEditor(ProjectFolder);
            ScriptableSingletons.ForgetAll();
            IsRunning = true;
            EditorAssemblies.LoadReferenced(editorAssemblies);
            Menus.Rebuild();
            MonoScript.CreateAll();
            AssetDatabase.ScanProject();

            foreach (var type in EditorAssemblies.Types.Where(t => t.IsDefined(typeof(InitializeOnLoadAttribute), false)))
            {
                try { RuntimeHelpers.RunClassConstructor(type.TypeHandle); }
                catch (TypeInitializationException e) { UnityEngine.Debug.LogException(e.InnerException ?? e); }
            }
            foreach (var method in EditorAssemblies.MethodsWith<InitializeOnLoadMethodAttribute>())
            {
                if (!method.IsStatic || method.GetParameters().Length != 0) continue;
                try { method.Invoke(null, null); }
                catch (TargetInvocationException e) { UnityEngine.Debug.LogException(e.InnerException ?? e); }
            }
        }

        /// <summary>
        /// Declares a package installed in the project ("Packages/&lt;name&gt;", as an embedded package) that
        /// holds these assemblies: PackageManager.PackageInfo finds it by name, asset path or assembly.
        /// </summary>
        public static void RegisterPackage(string name, string displayName, string version, params Assembly[] assemblies) =>
            PackageManager.PackageInfo.Declare(name, displayName, version, assemblies);

        /// <summary>One editor tick: EditorApplication.delayCall and update, the UIElements scheduler, a game frame while playing.</summary>
        public static void Tick()
        {
            // Web requests in flight finish within the tick, as they would while the real editor ticks on.
            UnityEngine.Networking.UnityWebRequest.WaitForRequestsInFlight(10000);
            EditorApplication.Tick();
            EngineBridge.TickScheduler((long)(TimeSinceStartup * 1000));
            // Each tick is one user action for Undo, as each event is in Unity.
            Undo.IncrementCurrentGroup();
        }

        public static void Tick(int count)
        {
            for (int i = 0; i < count; i++) Tick();
        }

        /// <summary>Runs a menu item by its path ("Window/Logic Toolkit/…"); false if missing or not valid now.</summary>
        public static bool ExecuteMenuItem(string path) => Menus.Execute(path);

        /// <summary>Every menu path declared with [MenuItem].</summary>
        public static IReadOnlyList<string> MenuItems => Menus.Paths;

        /// <summary>Loads the asset at "Assets/…" and opens it as a double-click would ([OnOpenAsset] handlers).</summary>
        public static bool OpenAsset(string assetPath)
        {
            var asset = AssetDatabase.LoadMainAssetAtPath(assetPath);
            if (asset == null) return false;
            return AssetDatabase.OpenAsset(asset);
        }

        /// <summary>The windows open now, in the order they were opened.</summary>
        public static IReadOnlyList<EditorWindow> Windows => EditorWindow.OpenWindows;

        /// <summary>The URLs Help.BrowseURL and the Package Manager window were asked to open.</summary>
        public static IReadOnlyList<string> OpenedUrls => Help.s_Opened;

        /// <summary>Runs a shortcut by its id (as declared in [Shortcut]/[ClutchShortcut]).</summary>
        public static bool ExecuteShortcut(string shortcutId) => ShortcutManagement.ShortcutManager.Execute(shortcutId);

        /// <summary>Writes what changed: dirty assets, editor preferences.</summary>
        public static void Save()
        {
            AssetDatabase.SaveAssets();
            EditorPrefs.Save();
        }

        /// <summary>Closes the windows (OnDisable/OnDestroy), saves, and stops the editor.</summary>
        public static void Quit()
        {
            if (!IsRunning) return;
            if (!EditorApplication.RaiseWantsToQuit()) return;
            EditorApplication.RaiseQuitting();
            if (EditorApplication.isPlaying) EditorApplication.isPlaying = false;
            foreach (var window in EditorWindow.OpenWindows.ToList())
                window.Close();
            Save();
            IsRunning = false;
            // The editor is gone: what runs after it in this process is a player.
            UnityEngine.Application.isEditor = false;
        }
    }
}
