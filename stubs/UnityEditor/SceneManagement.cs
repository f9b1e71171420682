// Stand-in for Unity's UnityEditor.SceneManagement.EditorSceneManager: the editor's scene settings and
// the sceneSaved event (raised when the host saves a scene).
using UnityEngine.SceneManagement;

namespace UnityEditor.SceneManagement
{
    public sealed class EditorSceneManager : SceneManager
    {
        public delegate void SceneSavedCallback(Scene scene);

        public static event SceneSavedCallback sceneSaved;

        public static bool preventCrossSceneReferences { get; set; } = true;

        internal static void RaiseSceneSaved(Scene scene) => sceneSaved?.Invoke(scene);

        public static bool SaveScene(Scene scene)
        {
            RaiseSceneSaved(scene);
            return true;
        }

        public static bool SaveOpenScenes()
        {
            for (int i = 0; i < sceneCount; i++) RaiseSceneSaved(GetSceneAt(i));
            return true;
        }
    }
}
