/*
 * Shows a function return node with its input port as the header. The body holds a bool input
 * field for the result and a port list view over the node's parameters.
 */
using UnityEditor;
using UnityEngine.UIElements;

namespace LogicToolkit.Editors {
    [CustomNodeEditor(typeof(FunctionReturnNode))]
    class FunctionReturnNodeEditor : NodeEditor {

        protected override void OnSetupElement() {

            base.OnSetupElement();

            SerializedProperty idProperty = NodeProperty.FindPropertyRelative(FunctionReturnNode.GetInputPortFieldName());
            PortField portField = new PortField(idProperty);
            GetNodeView().SetHeader(portField);

        }

        public override VisualElement CreateElement() {

            VisualElement container = new VisualElement();

            SerializedProperty successProperty = NodeProperty.FindPropertyRelative(FunctionReturnNode.GetResultFieldName());
            // Forces an InputField<bool> element for the result property.
            InputFieldElementBase successField = InputFieldElementUtility.CreateElement(successProperty, typeof(InputField<bool>));
            container.Add(successField);

            SerializedProperty dataPortsProperty = NodeProperty.FindPropertyRelative(nameof(FunctionReturnNode._Parameters));
            // The parameters are an identified list, and Label() gives the name of the inner list
            // property that the port list view edits.
            SerializedProperty dataPortsListProperty = dataPortsProperty.FindPropertyRelative(Internal.IdentifiedList<UniqueId, Core.PortArgument<InputDataPortWithType>>.Label());

            PropertyDrawers.PortListView listView = new PropertyDrawers.PortListView(dataPortsListProperty);
            container.Add(listView);

            return container;

        }

    }

}
