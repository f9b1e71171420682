/*
 * Loads the editor style sheets once and attaches them to elements. The static constructor queues
 * two paths under a common folder: one chosen by whether the editor uses the Pro skin, and one
 * shared. ApplyStyleSheets retries loading whatever is still queued on each call. It attaches the
 * cached sheets only when nothing remains pending. ApplyStyleSheet loads one sheet by relative
 * path each time it is called, without caching.
 */
using System.Collections.Generic;
using App.Blackboard.Data;
using Localization;
using UnityEditor;
using UnityEngine.UIElements;

namespace Controls
{
    internal static class StyleSheetLoader
    {
        public static readonly string ContainerUssClass;
        public static readonly string ButtonVariantOneUssClass;
        public static readonly string ButtonVariantTwoUssClass;
        public static readonly string ButtonVariantThreeUssClass;

        private static List<string> s_PendingPaths;
        private static List<StyleSheet> s_LoadedSheets;

        static StyleSheetLoader()
        {
            ContainerUssClass = StringTable.GetString377();
            ButtonVariantOneUssClass = Button.ussClassName + StringTable.GetString378();
            ButtonVariantTwoUssClass = Button.ussClassName + StringTable.GetString379();
            ButtonVariantThreeUssClass = Button.ussClassName + StringTable.GetString380();
            s_PendingPaths = new List<string>();
            s_LoadedSheets = new List<StyleSheet>();

            string skinPath = FilePathUtility.CombinePaths(
                StringTable.GetString381(),
                EditorGUIUtility.isProSkin ? StringTable.GetString383() : StringTable.GetString382());
            s_PendingPaths.Add(skinPath);
            s_PendingPaths.Add(FilePathUtility.CombinePaths(StringTable.GetString381(), StringTable.GetString384()));
        }

        public static bool ApplyStyleSheets(VisualElement element)
        {
            // Loaded sheets stay cached, so once both are in, later calls skip loading. If any
            // path still fails, nothing is attached and the method returns false, so a later call
            // can try again.
            if (s_PendingPaths.Count != 0 && !TryLoadPendingSheets())
            {
                return false;
            }

            for (int i = 0; i < s_LoadedSheets.Count; i++)
            {
                element.styleSheets.Add(s_LoadedSheets[i]);
            }

            return true;
        }

        public static bool ApplyStyleSheet(VisualElement element, string path)
        {
            path = FilePathUtility.CombinePaths(StringTable.GetString381(), path);
            StyleSheet sheet = EditorResourceLoader.LoadEditorAssetWithExtension<StyleSheet>(path, StringTable.GetString385());
            if (sheet != null)
            {
                element.styleSheets.Add(sheet);
                return true;
            }

            return false;
        }

        private static bool TryLoadPendingSheets()
        {
            // Walks backwards so that RemoveAt(i) does not shift entries not yet visited. When
            // both sheets load in the same call, the shared one is cached first and the skin one
            // last.
            for (int i = s_PendingPaths.Count - 1; i >= 0; i--)
            {
                string path = s_PendingPaths[i];
                StyleSheet sheet = EditorResourceLoader.LoadEditorAssetWithExtension<StyleSheet>(path, StringTable.GetString385());
                if (sheet != null)
                {
                    s_LoadedSheets.Add(sheet);
                    s_PendingPaths.RemoveAt(i);
                }
            }

            return s_PendingPaths.Count == 0;
        }
    }
}
