// Stand-in for Unity (the stand-in's own machinery, no Unity counterpart): the engine loop that a host's start calls in place of the Unity player.
//
//   Engine.Start();                    // [RuntimeInitializeOnLoadMethod] methods up to BeforeSceneLoad
//   var scene = Engine.LoadScene("Main"); // raises SceneManager.sceneLoaded, then AfterSceneLoad methods
//   ... create GameObjects ...
//   Engine.RunFrames(600);             // each frame: Start, FixedUpdate, Update, LateUpdate, OnGUI, destroys
//   Engine.Quit();                     // OnApplicationQuit, then every scene is unloaded
//
// Each frame advances Time by Time.captureDeltaTime (1/60 s unless set); FixedUpdate runs as often as
// the fixed clock (Time.fixedDeltaTime steps) needs to catch up with Time.time. Debug.Break pauses the
// loop: RunFrames stops after the frame that called it, until Resume.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine.StandIn
{
    public static class Engine
    {
        /// <summary>One GUI.Label (or GUI.Box/Toggle text) drawn during the last frame's OnGUI.</summary>
        public readonly struct GuiLabel
        {
            public GuiLabel(Rect rect, string text, Color color, GUIStyle style)
            {
                Rect = rect;
                Text = text;
                Color = color;
                Style = style;
            }

            public Rect Rect { get; }
            public string Text { get; }
            public Color Color { get; }
            public GUIStyle Style { get; }

            public override string ToString() => $"{Rect}: {Text}";
        }

        private sealed class PendingDestroy
        {
            public Object target;
            public float dueTime;
        }

        private static readonly List<MonoBehaviour> s_Behaviours = new();
        private static readonly List<PendingDestroy> s_PendingDestroys = new();
        private static List<Action> s_NextFrame = new();
        private static List<Action> s_DueThisFrame = new();
        private static bool s_InFrame;
        private static readonly List<GuiLabel> s_GuiLabels = new();
        private static readonly List<GuiLabel> s_LastFrameGuiLabels = new();
        private static readonly object s_Lock = new();
        private static MainThreadContext s_Context;
        private static Thread s_MainThread;
        private static bool s_Started;
        private static bool s_AfterSceneLoadDone;
        private static bool s_Quitting;
        private static bool s_FirstFrame = true;
        private static float s_NextFixedTime;

        /// <summary>Set by Debug.Break: RunFrames stops after the current frame.</summary>
        public static bool IsPaused { get; private set; }

        public static bool IsStarted => s_Started;

        /// <summary>True while OnGUI messages are being sent (GUI calls are valid only then).</summary>
        public static bool IsInOnGUI { get; private set; }

        /// <summary>What GUI.Label drew during the last completed frame (its OnGUI phase).</summary>
        public static IReadOnlyList<GuiLabel> GuiLabels => s_LastFrameGuiLabels;

        /// <summary>Every Unity object that is alive (not destroyed), in creation order.</summary>
        public static IReadOnlyList<Object> Objects => Object.GetLiveObjects();

        public static Object FindObject(int instanceId) => Object.FindObjectFromInstanceID(instanceId);

        internal static bool IsMainThread => s_MainThread == null || Thread.CurrentThread == s_MainThread;

        /// <summary>
        /// Starts the player: the calling thread becomes the main thread (with a synchronization
        /// context whose posts run in the loop), and the [RuntimeInitializeOnLoadMethod] methods of
        /// SubsystemRegistration, AfterAssembliesLoaded, BeforeSplashScreen and BeforeSceneLoad run.
        /// The assemblies are the loaded ones and those they reference, unless given.
        /// </summary>
        public static void Start(IEnumerable<Assembly> assemblies = null)
        {
            // After Quit the player can start again (as entering play mode again does): the loop's
            // state is reset and the initialize methods run again.
            if (s_Started && !s_Quitting) return;
            s_Started = true;
            s_Quitting = false;
            s_AfterSceneLoadDone = false;
            IsPaused = false;
            lock (s_Lock)
            {
                s_PendingDestroys.Clear();
                s_NextFrame.Clear();
                s_DueThisFrame.Clear();
            }
            UseCurrentThreadAsMainThread();
            Application.isPlaying = true;
            Time.Reset(realtime: false);
            s_FirstFrame = true;
            s_NextFixedTime = 0f;

            s_InitMethods = CollectRuntimeInitializeMethods(assemblies ?? GetPlayerAssemblies());
            RunInitializeMethods(RuntimeInitializeLoadType.SubsystemRegistration);
            RunInitializeMethods(RuntimeInitializeLoadType.AfterAssembliesLoaded);
            RunInitializeMethods(RuntimeInitializeLoadType.BeforeSplashScreen);
            RunInitializeMethods(RuntimeInitializeLoadType.BeforeSceneLoad);
        }

        private static List<(RuntimeInitializeLoadType, MethodInfo)> s_InitMethods = new();

        private static IEnumerable<Assembly> GetPlayerAssemblies()
        {
            var result = new List<Assembly>();
            var seen = new HashSet<string>();
            var queue = new Queue<Assembly>();
            var entry = Assembly.GetEntryAssembly();
            if (entry != null) queue.Enqueue(entry);
            foreach (var loaded in AppDomain.CurrentDomain.GetAssemblies()) queue.Enqueue(loaded);
            // As in a player, the script assemblies beside the program count even if no code has used them yet.
            foreach (var path in Directory.EnumerateFiles(AppContext.BaseDirectory, "*.dll"))
            {
                try
                {
                    if (FileReferencesEngine(path)) queue.Enqueue(Assembly.Load(AssemblyName.GetAssemblyName(path)));
                }
                catch (Exception)
                {
                    // Not a loadable .NET assembly.
                }
            }
            while (queue.Count > 0)
            {
                var assembly = queue.Dequeue();
                if (assembly.IsDynamic || !seen.Add(assembly.FullName)) continue;
                result.Add(assembly);
                foreach (var reference in assembly.GetReferencedAssemblies())
                {
                    if (seen.Contains(reference.FullName)) continue;
                    try
                    {
                        queue.Enqueue(Assembly.Load(reference));
                    }
                    catch (Exception)
                    {
                        // An assembly that cannot be loaded has no initialize methods to run.
                    }
                }
            }
            return result;
        }

        private static List<(RuntimeInitializeLoadType, MethodInfo)> CollectRuntimeInitializeMethods(IEnumerable<Assembly> assemblies)
        {
            var result = new List<(RuntimeInitializeLoadType, MethodInfo)>();
            foreach (var assembly in assemblies)
            {
                if (!ReferencesEngine(assembly)) continue;
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException exception)
                {
                    types = exception.Types.Where(t => t != null).ToArray();
                }
                foreach (var type in types)
                {
                    if (type.ContainsGenericParameters) continue;
                    foreach (var method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        var attribute = method.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>(false);
                        if (attribute == null || method.GetParameters().Length != 0) continue;
                        result.Add((attribute.loadType, method));
                    }
                }
            }
            return result;
        }

        /// <summary>Reads the file's assembly references (without loading it) to see whether it uses the engine.</summary>
        private static bool FileReferencesEngine(string path)
        {
            var engineName = typeof(Object).Assembly.GetName().Name;
            using var stream = File.OpenRead(path);
            using var reader = new PEReader(stream);
            if (!reader.HasMetadata) return false;
            var metadata = reader.GetMetadataReader();
            foreach (var handle in metadata.AssemblyReferences)
            {
                if (metadata.GetString(metadata.GetAssemblyReference(handle).Name) == engineName) return true;
            }
            return false;
        }

        private static bool ReferencesEngine(Assembly assembly)
        {
            var engine = typeof(Object).Assembly;
            if (assembly == engine) return false;
            var engineName = engine.GetName().Name;
            return assembly.GetReferencedAssemblies().Any(r => r.Name == engineName);
        }

        private static void RunInitializeMethods(RuntimeInitializeLoadType loadType)
        {
            foreach (var (type, method) in s_InitMethods)
            {
                if (type != loadType) continue;
                try
                {
                    method.Invoke(null, null);
                }
                catch (TargetInvocationException exception)
                {
                    Debug.LogException(exception.InnerException ?? exception);
                }
            }
        }

        /// <summary>
        /// Loads a new empty scene (Single: the loaded scenes are unloaded first) and makes it active.
        /// GameObjects made before any scene existed move into it. Raises SceneManager.sceneLoaded;
        /// after the first load the AfterSceneLoad initialize methods run.
        /// </summary>
        public static Scene LoadScene(string name, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (!s_Started) Start();
            if (mode == LoadSceneMode.Single)
            {
                foreach (var loaded in SceneManager.GetLoadedScenes()) UnloadScene(loaded);
            }

            var scene = SceneManager.CreateScene(name, "Assets/Scenes/" + name + ".unity");
            foreach (var obj in Object.GetLiveObjects())
            {
                if (obj is GameObject gameObject && !gameObject.m_Scene.IsValid()) gameObject.m_Scene = scene;
            }
            SceneManager.MarkLoaded(scene, mode, mode == LoadSceneMode.Single);

            if (!s_AfterSceneLoadDone)
            {
                s_AfterSceneLoadDone = true;
                RunInitializeMethods(RuntimeInitializeLoadType.AfterSceneLoad);
            }
            return scene;
        }

        /// <summary>Destroys the scene's GameObjects (OnDisable, OnDestroy) and raises SceneManager.sceneUnloaded.</summary>
        public static void UnloadScene(Scene scene)
        {
            if (!scene.isLoaded) return;
            foreach (var root in scene.GetRootGameObjects()) DestroyNow(root);
            SceneManager.MarkUnloaded(scene);
        }

        /// <summary>Runs up to count frames; stops early when paused (Debug.Break) or quitting. Returns the frames run.</summary>
        public static int RunFrames(int count)
        {
            int run = 0;
            while (run < count && !IsPaused && !s_Quitting)
            {
                RunFrame();
                run++;
            }
            return run;
        }

        /// <summary>Clears the pause set by Debug.Break.</summary>
        public static void Resume() => IsPaused = false;

        internal static void Pause() => IsPaused = true;

        /// <summary>One frame: time step, Start, FixedUpdate(s), Update, LateUpdate, OnGUI, pending destroys.</summary>
        public static void RunFrame()
        {
            if (!s_Started) Start();

            if (s_FirstFrame) s_FirstFrame = false;
            else Time.Advance();
            Time.AdvanceFrame();
            PromoteNextFrame();
            s_InFrame = true;
            try
            {
                RunFrameBody();
            }
            finally
            {
                s_InFrame = false;
            }
        }

        private static void RunFrameBody()
        {
            RunStarts();

            // The fixed clock catches up with the game clock in steps of fixedDeltaTime.
            while (s_NextFixedTime <= Time.time && Time.timeScale > 0f)
            {
                Time.SetFixed(s_NextFixedTime);
                s_NextFixedTime += Time.fixedDeltaTime;
                Time.inFixedTimeStep = true;
                try
                {
                    SendToActive("FixedUpdate");
                }
                finally
                {
                    Time.inFixedTimeStep = false;
                }
                RunStarts();
            }

            RunPendingContinuations();
            RunStarts();
            SendToActive("Update");
            RunPendingContinuations();
            SendToActive("LateUpdate");

            s_GuiLabels.Clear();
            IsInOnGUI = true;
            try
            {
                GUI.ResetFrameState();
                SendToActive("OnGUI");
            }
            finally
            {
                IsInOnGUI = false;
            }
            s_LastFrameGuiLabels.Clear();
            s_LastFrameGuiLabels.AddRange(s_GuiLabels);

            ProcessDestroys(false);
        }

        /// <summary>
        /// Runs OnApplicationQuit on every behaviour, then unloads every scene (OnDisable/OnDestroy) and
        /// destroys what is pending. RunFrames does not run frames after this.
        /// </summary>
        public static void Quit()
        {
            if (!s_Started || s_Quitting) return;
            s_Quitting = true;
            foreach (var behaviour in SnapshotBehaviours())
            {
                if (!behaviour.m_Destroyed && behaviour.gameObject.activeInHierarchy) Messages.Send(behaviour, "OnApplicationQuit");
            }
            Application.RaiseQuitting();

            foreach (var scene in SceneManager.GetLoadedScenes()) UnloadScene(scene);
            foreach (var root in SceneManager.DontDestroyOnLoadScene.GetRootGameObjects()) DestroyNow(root);
            ProcessDestroys(true);
            Application.isPlaying = false;
        }

        public static bool IsQuitting => s_Quitting;

        internal static void RegisterBehaviour(MonoBehaviour behaviour)
        {
            lock (s_Lock)
            {
                s_Behaviours.Add(behaviour);
            }
        }

        private static MonoBehaviour[] SnapshotBehaviours()
        {
            lock (s_Lock)
            {
                s_Behaviours.RemoveAll(b => b.m_Destroyed);
                return s_Behaviours.ToArray();
            }
        }

        private static void RunStarts()
        {
            foreach (var behaviour in SnapshotBehaviours())
            {
                if (behaviour.m_Started || !behaviour.isActiveAndEnabled) continue;
                behaviour.m_Started = true;
                Messages.Send(behaviour, "Start");
            }
        }

        private static void SendToActive(string message)
        {
            foreach (var behaviour in SnapshotBehaviours())
            {
                if (!behaviour.m_Started || !behaviour.isActiveAndEnabled) continue;
                Messages.Send(behaviour, message);
            }
        }

        internal static void QueueDestroy(Object target, float delay)
        {
            lock (s_Lock)
            {
                s_PendingDestroys.Add(new PendingDestroy { target = target, dueTime = Time.time + Math.Max(0f, delay) });
            }
        }

        private static void ProcessDestroys(bool all)
        {
            List<PendingDestroy> due;
            lock (s_Lock)
            {
                due = s_PendingDestroys.Where(p => all || p.dueTime <= Time.time).ToList();
                foreach (var pending in due) s_PendingDestroys.Remove(pending);
            }
            foreach (var pending in due) DestroyNow(pending.target);
        }

        /// <summary>Destroys at once: OnDisable (if enabled), OnDestroy (if awoken), children first for a GameObject.</summary>
        internal static void DestroyNow(Object target)
        {
            if ((object)target == null || target.m_Destroyed) return;
            switch (target)
            {
                case GameObject gameObject:
                    DestroyGameObject(gameObject);
                    break;
                case Transform transform:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component component:
                    DestroyComponent(component);
                    break;
                case ScriptableObject scriptableObject:
                    scriptableObject.Disable();
                    Messages.Send(scriptableObject, "OnDestroy");
                    scriptableObject.MarkDestroyed();
                    break;
                default:
                    target.MarkDestroyed();
                    break;
            }
        }

        private static void DestroyGameObject(GameObject gameObject)
        {
            if (gameObject.activeInHierarchy)
            {
                foreach (var component in gameObject.m_Components.ToArray()) component.Deactivate();
            }
            foreach (Transform child in gameObject.transform) DestroyGameObject(child.gameObject);
            foreach (var component in gameObject.m_Components.ToArray())
            {
                if (component.m_Destroyed) continue;
                if (component is MonoBehaviour && component.m_Awoken) Messages.Send(component, "OnDestroy");
                component.MarkDestroyed();
            }
            gameObject.transform.DetachFromParent();
            gameObject.MarkDestroyed();
        }

        private static void DestroyComponent(Component component)
        {
            component.Deactivate();
            if (component is MonoBehaviour && component.m_Awoken) Messages.Send(component, "OnDestroy");
            component.gameObject?.DetachComponent(component);
            component.MarkDestroyed();
        }

        /// <summary>Queues a continuation to run at the start of the next frame's Update phase.</summary>
        internal static void OnNextFrame(Action action)
        {
            lock (s_Lock)
            {
                s_NextFrame.Add(action);
            }
        }

        /// <summary>
        /// Makes the calling thread the main thread, with a synchronization context whose posts run in
        /// RunPendingContinuations (the player's loop; the editor, which starts on its own main thread, on its tick).
        /// </summary>
        public static void UseCurrentThreadAsMainThread()
        {
            s_MainThread = Thread.CurrentThread;
            s_Context = new MainThreadContext();
            SynchronizationContext.SetSynchronizationContext(s_Context);
        }

        /// <summary>Queues a continuation to run on the main thread (in the loop, or when the editor ticks).</summary>
        internal static void PostToMainThread(Action action)
        {
            if (s_Context != null) s_Context.Post(_ => action(), null);
            else OnNextFrame(action);
        }

        /// <summary>
        /// Runs the continuations due now: those waiting for this frame (Awaitable.NextFrameAsync)
        /// and the posts to the main thread's synchronization context. The loop calls it every frame;
        /// an editor's tick may call it too.
        /// </summary>
        public static void RunPendingContinuations()
        {
            // Outside a frame (an editor's tick) the call itself is the frame boundary.
            if (!s_InFrame) PromoteNextFrame();
            List<Action> due;
            lock (s_Lock)
            {
                due = s_DueThisFrame;
                s_DueThisFrame = new List<Action>();
            }
            foreach (var action in due) Run(action);
            s_Context?.RunPosted();
        }

        /// <summary>What waited for the next frame becomes due: it runs in this frame, not in the one that queued it.</summary>
        private static void PromoteNextFrame()
        {
            lock (s_Lock)
            {
                s_DueThisFrame.AddRange(s_NextFrame);
                s_NextFrame.Clear();
            }
        }

        private static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
            }
        }

        /// <summary>Records a GUI.Label drawn during OnGUI.</summary>
        internal static void RecordGuiLabel(Rect rect, string text, Color color, GUIStyle style)
        {
            s_GuiLabels.Add(new GuiLabel(rect, text, color, style));
        }

        /// <summary>Runs posted work on the main thread, in the loop.</summary>
        private sealed class MainThreadContext : SynchronizationContext
        {
            private readonly Queue<(SendOrPostCallback, object)> m_Queue = new();

            public override void Post(SendOrPostCallback d, object state)
            {
                lock (m_Queue)
                {
                    m_Queue.Enqueue((d, state));
                }
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                if (IsMainThread) d(state);
                else
                {
                    using var done = new ManualResetEventSlim();
                    Post(s =>
                    {
                        try
                        {
                            d(s);
                        }
                        finally
                        {
                            done.Set();
                        }
                    }, state);
                    done.Wait();
                }
            }

            public override SynchronizationContext CreateCopy() => this;

            public void RunPosted()
            {
                int count;
                lock (m_Queue)
                {
                    count = m_Queue.Count;
                }
                // Only what was posted before this call runs now; later posts wait for the next run.
                for (int i = 0; i < count; i++)
                {
                    (SendOrPostCallback, object) item;
                    lock (m_Queue)
                    {
                        if (m_Queue.Count == 0) return;
                        item = m_Queue.Dequeue();
                    }
                    try
                    {
                        item.Item1(item.Item2);
                    }
                    catch (Exception exception)
                    {
                        Debug.LogException(exception);
                    }
                }
            }
        }
    }
}
