// Stand-in for Unity's UnityEditor.Selection: the selected objects, with selectionChanged raised
// (and OnSelectionChange sent to the open windows) when they change.
using System;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    public sealed class Selection
    {
        static Object[] s_Objects = Array.Empty<Object>();

        public static Action selectionChanged;

        public static Object activeObject
        {
            get => s_Objects.Length > 0 ? s_Objects[0] : null;
            set => objects = value == null ? Array.Empty<Object>() : new[] { value };
        }

        public static int activeInstanceID
        {
            get => activeObject != null ? activeObject.GetInstanceID() : 0;
            set => activeObject = EditorUtility.InstanceIDToObject(value);
        }

        public static GameObject activeGameObject
        {
            get => activeObject as GameObject ?? (activeObject as Component)?.gameObject;
            set => activeObject = value;
        }

        public static Transform activeTransform => activeGameObject != null ? activeGameObject.transform : null;

        /// <summary>
        /// Always null in this stub; Unity returns the context set with SetActiveObjectWithContext.
        /// </summary>
        public static Object activeContext => null;

        public static Object[] objects
        {
            get => s_Objects.Where(o => o != null).ToArray();
            set
            {
                var next = (value ?? Array.Empty<Object>()).Where(o => o != null).Distinct().ToArray();
                if (next.SequenceEqual(s_Objects)) return;
                s_Objects = next;
                selectionChanged?.Invoke();
                EditorWindow.SendToAll("OnSelectionChange");
            }
        }

        public static GameObject[] gameObjects => objects.OfType<GameObject>().ToArray();

        public static int[] instanceIDs
        {
            get => objects.Select(o => o.GetInstanceID()).ToArray();
            set => objects = (value ?? Array.Empty<int>()).Select(EditorUtility.InstanceIDToObject).ToArray();
        }

        public static int count => s_Objects.Length;

        public static bool Contains(Object obj) => obj != null && s_Objects.Contains(obj);

        public static bool Contains(int instanceID) => s_Objects.Any(o => o != null && o.GetInstanceID() == instanceID);

        /// <summary>
        /// The mode is ignored here, so no top-level, deep or asset filtering happens; Unity
        /// filters the selection by it.
        /// </summary>
        public static T[] GetFiltered<T>(SelectionMode mode) => objects.OfType<T>().ToArray();

        public static string[] assetGUIDs =>
            objects.Select(AssetDatabase.GetAssetPath).Where(p => p.Length > 0).Select(AssetDatabase.AssetPathToGUID).ToArray();
    }

    [Flags]
    public enum SelectionMode
    {
        Unfiltered = 0,
        TopLevel = 1,
        Deep = 2,
        ExcludePrefab = 4,
        Editable = 8,
        Assets = 16,
        DeepAssets = 32,
    }
}
