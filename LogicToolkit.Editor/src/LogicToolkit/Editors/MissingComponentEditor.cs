/*
 * Shown for a component whose type cannot be resolved: an error help box at the top of the content
 * lists the missing type data found through the component's id.
 */
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;
using Localization;
using Controls;

namespace LogicToolkit.Editors
{
    internal class MissingComponentEditor : NodeComponentEditor
    {
        protected override void SetupFields(SerializedProperty property, NodeContentContainer contentContianer)
        {
            HelpBoxElement helpBoxGroup = new HelpBoxElement();
            string message = L10n.Tr(StringTable.GetString561());
            helpBoxGroup.SetText(message);
            helpBoxGroup.SetMessageType(HelpBoxMessageType.Error);

            // Empties the help box's own content so only the missing-type field built next appears
            // there, capped at 300 pixels wide.
            helpBoxGroup.contentContainer.Clear();
            ManagedReferenceMissingType managedRefMissingType = ManagedReferenceEditorUtility.FindMissingReference(property.serializedObject.targetObject,
                Component.Id);
            TextField textField = helpBoxGroup.BuildMissingTypeField(managedRefMissingType);
            textField.style.maxWidth = 300;

            contentContianer.Add(helpBoxGroup, FieldPlacement.Top);
        }
    }
}
