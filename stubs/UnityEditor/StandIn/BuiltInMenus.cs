// Stand-in for the Unity editor's own menu items that the toolkit's users reach for and that no assembly
// of the project declares, so that they can be run by path like the project's own.
namespace UnityEditor.StandIn
{
    internal static class BuiltInMenus
    {
        /// <summary>Opens the Project Settings window on its first page (the project's [SettingsProvider] pages).</summary>
        [MenuItem("Edit/Project Settings...", false, 259)]
        static void OpenProjectSettings() => SettingsService.OpenProjectSettings();

        /// <summary>Opens the Inspector window on the active selection.</summary>
        [MenuItem(InspectorWindow.MenuPath, false, 2002)]
        static void OpenInspector() => EditorWindow.GetWindow<InspectorWindow>();
    }
}
