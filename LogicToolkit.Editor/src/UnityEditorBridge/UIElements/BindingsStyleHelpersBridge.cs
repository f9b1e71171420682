using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.UIElements;

namespace LogicToolkit.UnityEditorBridge.UIElements
{
    /// <summary>
    /// What binding gives a bound field, for fields that are kept in step with their property by
    /// hand: the property's context menu and its override styling.
    /// </summary>
    public static class BindingsStyleHelpersBridge
    {
        /// <summary>
        /// A right click on the element opens the property's context menu.
        /// </summary>
        public static void RegisterRightClickMenu(VisualElement element, SerializedProperty property)
        {
            var menuProperty = property.Copy();
            element.RegisterCallback<MouseUpEvent>(evt =>
            {
                if (evt.button != (int)MouseButton.RightMouse)
                    return;
                var menu = EditorGUI.FillPropertyContextMenu(menuProperty);
                menu?.DropDown(new Rect(evt.mousePosition, Vector2.zero));
                evt.StopPropagation();
            });
        }

        /// <summary>
        /// Marks the element as a prefab override while the property overrides its prefab.
        /// </summary>
        public static void UpdateElementStyle(VisualElement element, SerializedProperty property)
        {
            element.EnableInClassList(BindingExtensions.prefabOverrideUssClassName, property.prefabOverride);
        }
    }
}
