using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;

namespace LogicToolkit.UnityEditorBridge.UIElements.Extensions
{
    public static class PanelExtensions
    {
        /// <summary>
        /// Converts a rect in the panel's world space to screen space, by the screen position of
        /// the window that owns the panel. A panel no window owns leaves the rect as it is.
        /// </summary>
        public static Rect WorldToScreen(this IPanel panel, Rect worldRect)
        {
            worldRect.position = WorldToScreen(panel, worldRect.position);
            return worldRect;
        }

        public static Vector2 WorldToScreen(this IPanel panel, Vector2 worldPosition)
        {
            var window = GetOwnerWindow(panel);
            if (window == null)
                return worldPosition;
            return worldPosition + window.position.position;
        }

        /// <summary>
        /// The editor window whose root element is on the panel.
        /// </summary>
        internal static EditorWindow GetOwnerWindow(IPanel panel)
        {
            if (panel == null)
                return null;
            foreach (var window in Resources.FindObjectsOfTypeAll<EditorWindow>())
            {
                if (window.rootVisualElement.panel == panel)
                    return window;
            }
            return null;
        }
    }
}
