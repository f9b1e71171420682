/*
 * Lays out the signal branch node. During setup the condition port goes in the node header. The
 * body is a plain container with the input port field above the negate port field.
 */
using LogicToolkit.StateMachines;
using UnityEditor;
using UnityEngine.UIElements;

namespace LogicToolkit.Editors.StateMachines
{
    [CustomNodeEditor(typeof(SignalBranchNode))]
    internal class SignalBranchNodeEditor : NodeEditor
    {
        protected override void OnSetupElement()
        {
            base.OnSetupElement();
            // Unlike the body fields, the header's condition field is created without a
            // ConfigureField call.
            var portProperty = NodeProperty.FindPropertyRelative(SignalBranchNode.Property_Condition);
            var condition = new PortField(portProperty);
            GetNodeView().SetHeader(condition);
        }

        public override VisualElement CreateElement()
        {
            var fields = new VisualElement();

            var propInput = NodeProperty.FindPropertyRelative(SignalBranchNode.Property_Input);
            var input = new PortField(propInput);
            // Both body fields pass a null label to ConfigureField instead of a preferred label.
            input.ConfigureField(null, propInput);
            fields.Add(input);

            var propNegate = NodeProperty.FindPropertyRelative(SignalBranchNode.Property_Negate);
            var negate = new PortField(propNegate);
            negate.ConfigureField(null, propNegate);
            fields.Add(negate);

            return fields;
        }
    }
}
