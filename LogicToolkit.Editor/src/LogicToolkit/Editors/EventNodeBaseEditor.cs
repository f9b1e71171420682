/*
 * Base editor for event nodes and their subclasses: it gives them sort order -1 and moves the
 * event receiver port into the node header.
 */
using UnityEditor;
using UnityEditor.UIElements;

namespace LogicToolkit.Editors
{
    [CustomNodeEditor(typeof(EventNodeBase), true)]
    internal class EventNodeBaseEditor : NodeEditor
    {
        private protected override void OnInitializeView()
        {
            base.OnInitializeView();

            sortOrder = -1;
        }

        protected override void OnSetupElement()
        {
            base.OnSetupElement();

            SerializedProperty assetPortProperty = NodeProperty.FindPropertyRelative(EventNodeBase.EventReceiverPortPropertyName);
            PortField portField = new PortField(assetPortProperty);
            GetNodeView().SetHeader(portField);

            // Registered as ignored so the body fields leave out the port that now sits in the
            // header.
            AddIgnoreProperty(assetPortProperty.propertyPath);
        }
    }
}
