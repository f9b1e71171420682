/*
 * Adds a project-window menu command that rewrites the selected assets and their .meta data
 * through AssetDatabase.ForceReserializeAssets, expanding selected folders to every asset path
 * beneath them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEditor;

namespace App.Blackboard.Data
{
    static class ForceReserializeMenu
    {
        [MenuItem("Assets/Logic Toolkit/Force Reserialize")]
        static void ForceReserialize ()
        {
            var list = new List<string>(Selection.objects.Length);
            foreach (var obj in Selection.objects)
            {

                var path = AssetDatabase.GetAssetPath(obj);
                if (string.IsNullOrEmpty(path))
                    continue;

                if ((File.GetAttributes(path) & FileAttributes.Directory) != 0)
                {
                    // The trailing slash keeps 'Assets/Foo' from also matching
                    // 'Assets/FooBar/x.asset' in the ordinal prefix test.
                    path += "/";
                    list.AddRange(AssetDatabase.GetAllAssetPaths().Where(s => s.StartsWith(path, StringComparison.Ordinal)));
                }
                else
                {
                    list.Add(path);
                }
            }

            // Selected objects with no asset path are skipped earlier, so nothing runs when the
            // list ends up empty.
            if (list.Count > 0)
            {
                AssetDatabase.ForceReserializeAssets(list, ForceReserializeAssetsOptions.ReserializeAssets | ForceReserializeAssetsOptions.ReserializeMetadata);
            }

        }
        [MenuItem("Assets/Logic Toolkit/Force Reserialize", validate = true)]
        static bool ClassLibrariesExportValidation ()
        {
            // Enables the menu only when the active object has an asset path; other selected
            // objects are not checked here.
            var path = AssetDatabase.GetAssetPath(Selection.activeObject);
            return !string.IsNullOrEmpty(path);
        }
    }
}
