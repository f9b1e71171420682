// Stand-in for Unity's UnityEngine.SceneManagement.Scene, SceneManager and LoadSceneMode: scenes are
// named sets of root GameObjects, loaded and unloaded by the stand-in's engine loop
// (UnityEngine.StandIn.Engine.LoadScene / UnloadScene), which raises sceneLoaded and sceneUnloaded.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    [Serializable]
    public struct Scene : IEquatable<Scene>
    {
        [SerializeField] private int m_Handle;

        internal Scene(int handle)
        {
            m_Handle = handle;
        }

        public int handle => m_Handle;

        public bool IsValid() => SceneManager.GetData(m_Handle) != null;

        public string name => SceneManager.GetData(m_Handle)?.name;

        public string path => SceneManager.GetData(m_Handle)?.path;

        public bool isLoaded => SceneManager.GetData(m_Handle)?.isLoaded ?? false;

        public bool isSubScene
        {
            get => SceneManager.GetData(m_Handle)?.isSubScene ?? false;
            set
            {
                var data = SceneManager.GetData(m_Handle);
                if (data != null) data.isSubScene = value;
            }
        }

        public int rootCount => GetRootGameObjects().Length;

        /// <summary>The GameObjects of this scene that have no parent, in creation order.</summary>
        public GameObject[] GetRootGameObjects()
        {
            var result = new List<GameObject>();
            // This stub returns an empty array for an invalid scene and still lists the objects of
            // a valid but unloaded one, whereas Unity throws ArgumentException for any scene that
            // is not loaded.
            if (!IsValid()) return result.ToArray();
            foreach (var obj in Object.GetLiveObjects())
            {
                if (obj is GameObject gameObject && gameObject.m_Scene.m_Handle == m_Handle && (object)gameObject.transform.parent == null)
                    result.Add(gameObject);
            }
            return result.ToArray();
        }

        public static bool operator ==(Scene lhs, Scene rhs) => lhs.m_Handle == rhs.m_Handle;
        public static bool operator !=(Scene lhs, Scene rhs) => lhs.m_Handle != rhs.m_Handle;

        public bool Equals(Scene other) => m_Handle == other.m_Handle;
        public override bool Equals(object other) => other is Scene scene && Equals(scene);
        public override int GetHashCode() => m_Handle;
        public override string ToString() => name ?? "(invalid scene)";
    }

    public class SceneManager
    {
        internal sealed class SceneData
        {
            public string name;
            public string path;
            public bool isLoaded;
            public bool isSubScene;
        }

        private static readonly Dictionary<int, SceneData> s_Scenes = new();
        private static int s_NextHandle;
        private static Scene s_ActiveScene;
        private static Scene s_DontDestroyOnLoadScene;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static event UnityAction<Scene> sceneUnloaded;

        public static Scene GetActiveScene() => s_ActiveScene;

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded) return false;
            s_ActiveScene = scene;
            return true;
        }

        public static int sceneCount
        {
            get
            {
                int count = 0;
                foreach (var pair in s_Scenes)
                {
                    if (pair.Value.isLoaded && pair.Key != s_DontDestroyOnLoadScene.handle) count++;
                }
                return count;
            }
        }

        public static Scene GetSceneAt(int index)
        {
            foreach (var pair in s_Scenes)
            {
                if (!pair.Value.isLoaded || pair.Key == s_DontDestroyOnLoadScene.handle) continue;
                if (index-- == 0) return new Scene(pair.Key);
            }
            throw new ArgumentException("Index is out of range");
        }

        internal static SceneData GetData(int handle) => handle != 0 && s_Scenes.TryGetValue(handle, out var data) ? data : null;

        /// <summary>The scene that objects given to DontDestroyOnLoad move to; it is never unloaded.</summary>
        internal static Scene DontDestroyOnLoadScene
        {
            get
            {
                if (!s_DontDestroyOnLoadScene.IsValid()) s_DontDestroyOnLoadScene = CreateScene("DontDestroyOnLoad", string.Empty);
                return s_DontDestroyOnLoadScene;
            }
        }

        internal static Scene CreateScene(string name, string path)
        {
            var handle = ++s_NextHandle;
            s_Scenes.Add(handle, new SceneData { name = name, path = path, isLoaded = true });
            return new Scene(handle);
        }

        internal static List<Scene> GetLoadedScenes()
        {
            var result = new List<Scene>();
            foreach (var pair in s_Scenes)
            {
                if (pair.Value.isLoaded && pair.Key != s_DontDestroyOnLoadScene.handle) result.Add(new Scene(pair.Key));
            }
            return result;
        }

        internal static void MarkLoaded(Scene scene, LoadSceneMode mode, bool makeActive)
        {
            if (makeActive || !s_ActiveScene.isLoaded) s_ActiveScene = scene;
            sceneLoaded?.Invoke(scene, mode);
        }

        internal static void MarkUnloaded(Scene scene)
        {
            var data = GetData(scene.handle);
            if (data == null) return;
            data.isLoaded = false;
            if (s_ActiveScene == scene)
            {
                s_ActiveScene = default;
                foreach (var loaded in GetLoadedScenes())
                {
                    s_ActiveScene = loaded;
                    break;
                }
            }
            sceneUnloaded?.Invoke(scene);
        }
    }
}
