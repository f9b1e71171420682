/*
 * Lays out the signal invert node only through its header and footer, with the input port field on
 * top and the output port field at the bottom.
 */
using LogicToolkit.StateMachines;
using UnityEditor;
using UnityEngine.UIElements;

namespace LogicToolkit.Editors.StateMachines
{
    [CustomNodeEditor(typeof(SignalInvertNode))]
    internal class SignalInvertNodeEditor : NodeEditor
    {

        protected override void OnSetupElement()
        {
            base.OnSetupElement();
            var propInput = NodeProperty.FindPropertyRelative(SignalInvertNode.Property_Input);
            var input = new PortField(propInput);
            GetNodeView().SetHeader(input);

            var propOutput = NodeProperty.FindPropertyRelative(SignalInvertNode.Property_Output);
            var output = new PortField(propOutput);
            GetNodeView().SetFooter(output);
        }

        public override VisualElement CreateElement()
        {
            // Returns null because the node has no body content besides the header and footer.
            return null;
        }
    }
}
