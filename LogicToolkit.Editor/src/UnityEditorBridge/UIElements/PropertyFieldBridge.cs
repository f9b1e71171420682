using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine.UIElements;

namespace LogicToolkit.UnityEditorBridge.UIElements
{
    public static class PropertyFieldBridge
    {
        /// <summary>
        /// The IMGUI container the property field made for a property drawn by an IMGUI drawer,
        /// or null when the field has none.
        /// </summary>
        public static IMGUIContainer GetIMGUIChildField(PropertyField propertyField)
        {
            for (var i = 0; i < propertyField.hierarchy.childCount; i++)
            {
                if (propertyField.hierarchy[i] is IMGUIContainer container)
                    return container;
            }
            return null;
        }

        /// <summary>
        /// The property the field draws.
        /// </summary>
        public static SerializedProperty GetSerializedProperty(PropertyField propertyField)
        {
            return propertyField.serializedProperty;
        }
    }
}
