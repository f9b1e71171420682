/*
 * Loads editor assets through AssetDatabase from the EditorResources folder inside the package's
 * asset path, with variants that retry under a second file extension when the first lookup returns
 * null.
 */
using System.IO;
using Controls;
using UnityEditor;
using UnityEngine;

namespace App.Blackboard.Data
{
    static class EditorResourceLoader
    {
        const string editorResourcesFolder = "EditorResources";

        /// <summary>
        /// Computed once at type initialization; every lookup below prefixes the caller's relative
        /// path with it.
        /// </summary>
        public static readonly string ResourcesPath = FilePathUtility.CombinePaths(LogicToolkit.Editors.AssetPackageInfo.PackageInfo.assetPath, editorResourcesFolder);

        public static UnityEngine.Object LoadEditorAsset (string path, System.Type type)
        {
            path = FilePathUtility.CombinePaths(ResourcesPath, path);
            return AssetDatabase.LoadAssetAtPath(path, type);
        }

        public static T LoadEditorAsset<T> (string path) where T : Object
        {
            path = FilePathUtility.CombinePaths(ResourcesPath, path);
            return AssetDatabase.LoadAssetAtPath<T>(path);
        }

        public static UnityEngine.Object LoadEditorAssetWithExtension (string path, string secondaryExtension, System.Type type)
        {
            var obj = LoadEditorAsset(path, type);
            if (obj != null) return obj;
            // Example: path 'Icons/a.psd' with secondaryExtension 'png' retries 'Icons/a.png', and
            // the resource prefix is added inside LoadEditorAsset.
            return LoadEditorAsset(Path.ChangeExtension(path, secondaryExtension), type);
        }

        public static T LoadEditorAssetWithExtension<T> (string path, string secondaryExtension) where T : Object
        {
            var obj = LoadEditorAsset<T>(path);
            if (obj != null) return obj;
            return LoadEditorAsset<T>(Path.ChangeExtension(path, secondaryExtension));
        }

        public static Texture2D LoadEditorTexture (string iconName)
        {
            Texture2D tex = EditorResourceLoader.LoadEditorAsset<Texture2D>(iconName);
            if (tex != null)
            {
                return tex;
            }

            // Retries with '.png' appended, so 'Stop' falls back to 'Stop.png'; a name already
            // ending in .png becomes 'x.png.png' on this second try.
            tex = EditorResourceLoader.LoadEditorAsset<Texture2D>(iconName + ".png");

            return tex;
        }
    }
}
