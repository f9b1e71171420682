/*
 * Builds the body of a ChangeVariableEvent node. A variable picker goes in the node header, its
 * type controls sit on the left, and an output data port field sits on the right. When the picked
 * variable's value type changes, the port is replaced by an OutputDataPort of the new type. The
 * wires it had are then re-attached to the new port, and the result is applied to the serialized
 * object.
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
    [CustomNodeComponentEditor(typeof(ChangeVariableEvent))]
    class ChangeVariableEventEditor : NodeComponentEditor
    {
        /// <summary>
        /// Assigned in SetupFields, which also registers the type-change handler that reads it.
        /// </summary>
        PortField portField;

        protected override void SetupFields(SerializedProperty property, NodeContentContainer contentContainer)
        {
            var dataTypeProperty = property.FindPropertyRelative(StringTable.GetString555());
            var typeContainer = new VisualElement();

            var dataTypeField = new VariableField(dataTypeProperty, StringTable.GetString0(), typeContainer);
            dataTypeField.AddValueTypeChangedHandler(OntypeField_TypeSelectionChanged);
            GetContentView().HeaderElement.GetContentContainer().Add(dataTypeField);
            contentContainer.Add(typeContainer, FieldPlacement.Left);

            var portProperty = property.FindPropertyRelative(StringTable.GetString130());
            portField = new PortField(portProperty);
            portField.ConfigureField(portProperty.GetLocalizedDisplayName(), portProperty);
            contentContainer.Add(portField, FieldPlacement.Right);
        }

        /// <summary>
        /// Incompatible ports in the graph are disabled against the new type first. The wire ids
        /// are copied into an array before the port value is replaced, because the assignment
        /// discards the old port object and its wires could no longer be enumerated. Each saved id
        /// is then connected to the new port.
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
