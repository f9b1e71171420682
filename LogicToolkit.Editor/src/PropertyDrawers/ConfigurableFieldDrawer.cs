/*
 * Draws the whole property as a single ToggleEnumField, configured with the drawer's preferred
 * label and the property, and returns it as the inspector element.
 */
using UnityEditor;
using UnityEngine.UIElements;

namespace PropertyDrawers
{
    internal sealed class ConfigurableFieldDrawer : PropertyDrawer
    {
        public override VisualElement CreatePropertyGUI(SerializedProperty property)
        {
            ToggleEnumField properties = new();
            properties.ConfigureField(preferredLabel, property);
            return properties;
        }
    }
}
