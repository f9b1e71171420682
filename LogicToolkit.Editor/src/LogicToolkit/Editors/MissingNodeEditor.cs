/*
 * Shows a node whose type cannot be found as an error help box with localized text and cleared
 * content. A text field for the missing type is built from the managed reference found by the
 * node's target object and Id, and it is capped at 300 pixels wide.
 */
using UnityEditor;
using UnityEngine.UIElements;

namespace LogicToolkit.Editors {
    class MissingNodeEditor : NodeEditor {
        public override VisualElement CreateElement() {

            VisualElement container = new VisualElement();

            Controls.HelpBoxElement helpBox = new Controls.HelpBoxElement();
            string text = L10n.Tr(L10nText.MissingNodeEditor_HelpBox_Text);
            helpBox.SetText(text);
            helpBox.SetMessageType(HelpBoxMessageType.Error);
            helpBox.contentContainer.Clear();

            ManagedReferenceMissingType missingType = Controls.ManagedReferenceEditorUtility.FindMissingReference(GetSerializedNode().Property.serializedObject.targetObject, Id);

            TextField typeName = helpBox.BuildMissingTypeField(missingType);
            typeName.style.maxWidth = 300;

            container.Add(helpBox);

            return container;
        }
    }
}
