/*
 * Editor helpers for assets: loading every asset of a type from the asset database, creating a new
 * asset through a save dialog, and deciding whether two objects belong to the same scene.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEditor;
using UnityEngine;
using Controls;

namespace LogicToolkit.Editors
{
    public static class AssetUtility
    {
        public static T[] FindAssets<T>(bool loadAll = false, params string[] searchInFolders) where T : Object
        {
            // The search filter uses only the short type name, and the loaded results are checked
            // against T.
            var guids = AssetDatabase.FindAssets("t:" + typeof(T).Name, searchInFolders);
            var outputAssets = new List<T>();

            foreach (var guid in guids)
            {
                var assetPath = AssetDatabase.GUIDToAssetPath(guid);

                if (loadAll)
                {
                    // With loadAll, sub-assets at the path are included too, but objects hidden
                    // from the hierarchy are skipped.
                    var allAssetsAtPath = AssetDatabase.LoadAllAssetsAtPath(assetPath).Where(a => a is T && (a.hideFlags & HideFlags.HideInHierarchy) == 0);
                    var specificAssets = allAssetsAtPath.Cast<T>();
                    outputAssets.AddRange(specificAssets);
                    continue;
                }

                // Only the main asset is loaded here; it comes back null when the main asset is
                // not a T, and such paths are skipped.
                var asset = AssetDatabase.LoadAssetAtPath<T>(assetPath);

                if (asset == null)
                {
                    continue;
                }

                outputAssets.Add(asset);
            }

            return outputAssets.ToArray();
        }

        internal static Object CreateAsset(System.Type type, System.Action<Object> updateAction = null)
        {
            var meta = TypeMenuInfo.Get(type);
            var name = meta.TypeName;

            // The path is empty when the dialog is cancelled, and then no object is created.
            var path = EditorUtility.SaveFilePanelInProject($"Create {name}", name, "asset", $"Create {name}");
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }

            var newObject = ObjectFactory.CreateInstance(type);
            // SmartReset puts the new object back to its defaults, so its name is saved first and
            // restored afterwards.
            var originalName = newObject.name;
            Unsupported.SmartReset(newObject);
            newObject.name = originalName;

            // The callback runs before the asset is written, so its changes are part of the saved
            // file.
            updateAction?.Invoke(newObject);

            AssetDatabase.CreateAsset(newObject, path);
            AssetDatabase.SaveAssetIfDirty(newObject);

            return newObject;
        }

        internal static T CreateAssetOf<T>(System.Action<T> updateAction = null) where T : Object
        {
            // Adapts the typed callback to the Object callback that CreateAsset expects.
            void Helper(Object obj) => updateAction?.Invoke(obj as T);
            return CreateAsset(typeof(T), Helper) as T;
        }

        /// <summary>
        /// Returns true when target is a persistent asset, whatever owner is. A scene object and an
        /// asset never count as sharing a scene in the other order.
        /// </summary>
        internal static bool AreInSameScene(Object owner, Object target)
        {
            if (owner == null || target == null)
            {
                return false;
            }

            if (EditorUtility.IsPersistent(target))
            {
                return true;
            }

            if (EditorUtility.IsPersistent(owner))
            {
                return false;
            }

            // Only GameObjects and Components have a scene here; for a component its GameObject is
            // used, and any other object kind gives false.
            var ownerGameObject = owner as GameObject;
            var component = owner as Component;
            if (ownerGameObject == null && component != null)
            {
                ownerGameObject = component.gameObject;
            }
            if (ownerGameObject == null || !ownerGameObject.scene.IsValid())
            {
                return false;
            }

            var targetGameObject = target as GameObject;
            component = target as Component;
            if (targetGameObject == null && component != null)
            {
                targetGameObject = component.gameObject;
            }
            if (targetGameObject == null || !targetGameObject.scene.IsValid())
            {
                return false;
            }

            // Both objects have valid scenes at this point, so the result is true only when those
            // scenes are the same.
            return ownerGameObject.scene == targetGameObject.scene;
        }
    }
}
