/*
 * Draws a port pair as one row: the first relative field stretches to fill the width, and the
 * second follows it at its natural size.
 */
using LogicToolkit.Editors;
using LogicToolkit.UnityEditorBridge;
using LogicToolkit.UnityEditorBridge.UIElements;
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.UIElements;
using Localization;

namespace PropertyDrawers
{
    internal sealed class PortPairDrawer : PropertyDrawer
    {
        public override VisualElement CreatePropertyGUI(SerializedProperty property)
        {
            VisualElement container = new VisualElement() { style = { flexGrow = 1f, flexDirection = FlexDirection.Row } };
            PropertyField value = PropertyFieldUtility.CreatePropertyField(property.FindPropertyRelative(StringTable.GetString158()), false, null);
            // Only this field grows, so the second keeps its own width at the end of the row.
            value.style.flexGrow = 1f;
            container.Add(value);
            PropertyField prefix = PropertyFieldUtility.CreatePropertyField(property.FindPropertyRelative(StringTable.GetString159()), false, null);
            container.Add(prefix);
            return container;
        }
    }
}
