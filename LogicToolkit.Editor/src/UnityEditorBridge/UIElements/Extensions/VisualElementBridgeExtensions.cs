using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;

namespace LogicToolkit.UnityEditorBridge.UIElements.Extensions
{
    public static class VisualElementBridgeExtensions
    {
        /// <summary>
        /// The element's rect in its own space grown to hold the bounding boxes of all its
        /// children, so content that overflows the element is included.
        /// </summary>
        public static Rect GetBoundingBox(this VisualElement element)
        {
            var layout = element.layout;
            float xMin = 0f, yMin = 0f, xMax = layout.width, yMax = layout.height;
            for (var i = 0; i < element.hierarchy.childCount; i++)
            {
                var child = element.hierarchy[i];
                var childBox = child.ChangeCoordinatesTo(element, child.GetBoundingBox());
                xMin = Mathf.Min(xMin, childBox.xMin);
                yMin = Mathf.Min(yMin, childBox.yMin);
                xMax = Mathf.Max(xMax, childBox.xMax);
                yMax = Mathf.Max(yMax, childBox.yMax);
            }
            return new Rect(xMin, yMin, xMax - xMin, yMax - yMin);
        }

        /// <summary>
        /// Sets the element's layout rect directly, as the layout pass would.
        /// </summary>
        public static void SetLayout(this VisualElement element, Rect layout)
        {
            element.layout = layout;
        }

        /// <summary>
        /// The editor window the element is shown in, or null when it is on no window's panel.
        /// </summary>
        public static EditorWindow GetOwnerWindow(this VisualElement element)
        {
            return PanelExtensions.GetOwnerWindow(element.panel);
        }
    }
}
