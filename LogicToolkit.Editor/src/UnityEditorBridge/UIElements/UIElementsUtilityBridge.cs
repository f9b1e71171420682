using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.UIElements;

namespace LogicToolkit.UnityEditorBridge.UIElements
{
    public static class UIElementsUtilityBridge
    {
        /// <summary>
        /// The tint the editor lays over its panels in play mode; white (no tint) until the
        /// editor sets one.
        /// </summary>
        public static Color editorPlayModeTintColor { get; set; } = Color.white;

        /// <summary>
        /// True for the event binding sends to an element when a serialized property is bound to
        /// it.
        /// </summary>
        public static bool IsSerializedPropertyBindEvent(EventBase evt)
        {
            return evt is SerializedPropertyBindEvent;
        }
    }
}
