/*
 * Builds the body of a GetVariableCompute component. A variable picker goes in the node header,
 * its type controls sit on the left, and an output data port field sits on the right. When the
 * variable's value type changes, the port is replaced by an OutputDataPort of that type. The wires
 * it had are moved onto the new port, and the change is applied to the serialized object.
 */
using Connectors;
using Localization;
using LogicToolkit.Editors.Extensions;
using LogicToolkit.Editors.Nodes;
using Metadata;
using System.Linq;
using UnityEditor;
using UnityEngine.UIElements;

namespace LogicToolkit.Editors
{
    [CustomNodeComponentEditor(typeof(GetVariableCompute))]
    class GetVariableComputeEditor : NodeComponentEditor
    {
        /// <summary>
        /// Assigned in SetupFields, which also registers the handler that reads it.
        /// </summary>
        PortField portField;

        protected override void SetupFields(SerializedProperty property, NodeContentContainer contentContainer)
        {
            var dataTypeProperty = property.FindPropertyRelative(GetVariableCompute.GetVariablePropertyName());
            var typeContainer = new VisualElement();

            var dataTypeField = new VariableField(dataTypeProperty, StringTable.GetString0(), typeContainer);
            dataTypeField.AddValueTypeChangedHandler(OntypeField_TypeSelectionChanged);
            GetContentView().HeaderElement.GetContentContainer().Add(dataTypeField);
            contentContainer.Add(typeContainer, FieldPlacement.Left);

            var portProperty = property.FindPropertyRelative(GetVariableCompute.DataPortPropertyName());
            portField = new PortField(portProperty);
            portField.ConfigureField(portProperty.GetLocalizedDisplayName(), portProperty);
            contentContainer.Add(portField, FieldPlacement.Right);
        }

        /// <summary>
        /// The old port's wire ids are copied before the managed reference is overwritten, because
        /// the old port is discarded by that assignment. Each saved id is then reconnected on the
        /// newly created port.
        /// </summary>
        void OntypeField_TypeSelectionChanged(System.Type type)
        {
            var dataProperty = portField.Property;
            var dataDataPort = portField.PortConnector as DataPortConnectorBase;
            dataDataPort.DisableIncompatiblePorts(this.NodeEditor?.GraphEditor, type);
            var copiedConnections = dataDataPort.EnumerateWireIds().ToArray();
            var portType = typeof(OutputDataPort<>).MakeGenericType(type);
            dataProperty.managedReferenceValue = System.Activator.CreateInstance(portType);

            using var _ = PortConnector.Get(dataProperty, out var outputPort);
            foreach (var outputConnection in copiedConnections)
                outputPort.ConnectWire(outputConnection, outputPort.PortType);
            dataProperty.serializedObject.ApplyModifiedProperties();
        }
    }
}
