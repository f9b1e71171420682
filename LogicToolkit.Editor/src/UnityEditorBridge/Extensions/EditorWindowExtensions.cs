using UnityEditor;
using UnityEngine;

namespace LogicToolkit.UnityEditorBridge.Extensions
{
    public static class EditorWindowExtensions
    {
        /// <summary>
        /// Shows the window as a drop-down of windowSize next to buttonRect (screen space), on
        /// the side the first entry of locationPriority names (below when none is given). Unlike
        /// ShowAsDropDown the window is a plain popup: it does not close by itself when it loses
        /// focus.
        /// </summary>
        public static void ShowAsDropDownNonAux(this EditorWindow window, Rect buttonRect, Vector2 windowSize, PopupLocation[] locationPriority)
        {
            var location = locationPriority != null && locationPriority.Length > 0 ? locationPriority[0] : PopupLocation.Below;
            Vector2 position;
            switch (location)
            {
                case PopupLocation.Left:
                    position = new Vector2(buttonRect.xMin - windowSize.x, buttonRect.yMin);
                    break;
                case PopupLocation.Right:
                    position = new Vector2(buttonRect.xMax, buttonRect.yMin);
                    break;
                default:
                    position = new Vector2(buttonRect.xMin, buttonRect.yMax);
                    break;
            }

            window.position = new Rect(position, windowSize);
            window.ShowPopup();
        }
    }
}
