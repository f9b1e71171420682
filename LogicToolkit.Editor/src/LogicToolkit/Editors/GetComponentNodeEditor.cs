/*
 * Adds a toggle bound to a GetComponentNode's resolve-to-base-type flag, appended after the
 * convert row's output port. Its property is registered with AddIgnoreProperty like the port
 * properties.
 */
using Connectors;
using LogicToolkit.UnityEditorBridge.Extensions;
using UnityEngine;
using UnityEngine.UIElements;

namespace LogicToolkit.Editors
{
    [CustomNodeEditor(typeof(GetComponentNode))]
    class GetComponentNodeEditor : ConvertNodeEditor
    {
        protected override void OnSetupElement()
        {
            base.OnSetupElement();

            var resolveToBaseTypeProperty = NodeProperty.FindPropertyRelative(GetComponentNode.ResolveToBaseTypePropertyName());
            var field = new Toggle
            {
                text = resolveToBaseTypeProperty.GetLocalizedDisplayName(),
                style =
                {
                    marginBottom = 0,
                    marginTop = 0
                }
            };
            // The toggle takes the button USS class, and its label's minimum width is cleared so
            // the label can shrink inside the row.
            field.AddToClassList(Button.ussClassName);
            field.AddManipulator(new SerializedPropertyBinding<bool>(resolveToBaseTypeProperty));
            field.labelElement.style.minWidth = 0;
            GetNodeView().GetControlRow().Add(field);
            AddIgnoreProperty(resolveToBaseTypeProperty.propertyPath);
        }
    }
}
