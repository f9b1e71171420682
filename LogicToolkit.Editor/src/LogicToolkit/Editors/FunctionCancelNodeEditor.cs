/*
 * Shows a function cancel node only as a footer port field for its execute field, with no body,
 * since CreateElement returns null. The port's property is ignored so it is not drawn again.
 */
using UnityEditor;
using UnityEngine.UIElements;

namespace LogicToolkit.Editors {
    [CustomNodeEditor(typeof(FunctionCancelNode))]
    class FunctionCancelNodeEditor : NodeEditor {

        protected override void OnSetupElement() {

            base.OnSetupElement();

            SerializedProperty idProperty = NodeProperty.FindPropertyRelative(FunctionCancelNode.GetExecuteFieldName());
            PortField portField = new PortField(idProperty);
            GetNodeView().SetFooter(portField);
            AddIgnoreProperty(idProperty.propertyPath);

        }

        public override VisualElement CreateElement() {
            return null;
        }
    }

}
