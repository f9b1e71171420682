/*
 * Draws a GetVariableComputeNode compactly. CreateElement reaches into the node's embedded
 * GetVariableCompute model, builds a variable picker and nests the output port field inside the
 * picker's object field input. Changing the variable's value type rebuilds the port with that type
 * and reconnects its wires. The display name follows the picker's label, and GetVariableCompute is
 * added to the searchable types.
 */
using Connectors;
using Localization;
using LogicToolkit.Editors.Extensions;
using Metadata;
using Reflection;
using System;
using System.Linq;
using UnityEditor;
using UnityEngine.UIElements;

namespace LogicToolkit.Editors
{
    [CustomNodeEditor(typeof(GetVariableComputeNode))]
    class GetVariableComputeNodeEditor : ComputeNodeBaseEditor
    {
        VariableField typeField;
        PortField dataPort;

        private protected override void OnInitializeView()
        {
            base.OnInitializeView();

            GetNodeView().AddConnection(new BackgroundColorBinding(GetNodeView().contentContainer));
        }

        /// <summary>
        /// Needs CreateElement to have run, since typeField is only assigned there.
        /// </summary>
        public override string DisplayName => typeField.GetLabel() + StringTable.GetString465();

        public override VisualElement CreateElement()
        {
            var computeModel = NodeProperty.FindPropertyRelative(GetVariableComputeNode.ComputeModelPropertyName());
            var embeddedComputeModel = ManagedReferenceEditor<DefaultSettings>.FindReferenceProperty(computeModel);
            var typeProperty = embeddedComputeModel.FindPropertyRelative(GetVariableCompute.GetVariablePropertyName());
            var dataProperty = embeddedComputeModel.FindPropertyRelative(GetVariableCompute.DataPortPropertyName());

            // No type container is passed; the port field is nested into the picker's input
            // further down instead.
            typeField = new VariableField(typeProperty, StringTable.GetString0(), null);
            typeField.AddValueTypeChangedHandler(OntypeField_TypeSelectionChanged);

            typeField.GetObjectField().style.alignSelf = Align.FlexEnd;
            typeField.GetObjectField().style.marginLeft = 15;

            dataPort = new PortField(dataProperty)
            {
                style =
                {
                    alignSelf = Align.FlexStart,
                }
            };
            dataPort.ConfigureField(StringTable.GetString0(), dataProperty);

            // Nesting the port inside the picker's input makes the picker and port one element,
            // which is returned as the node body.
            typeField.GetObjectFieldInput().Add(dataPort);
            return typeField;
        }

        /// <summary>
        /// Follows the same steps as the component editors: disable incompatible ports, copy the
        /// wire ids, replace the port with OutputDataPort of the new type, reconnect the wires and
        /// apply. This editor is itself the node editor, so it passes GraphEditor directly.
        /// </summary>
        void OntypeField_TypeSelectionChanged(Type type)
        {
            var dataProperty = dataPort.Property;
            var dataDataPort = dataPort.PortConnector as DataPortConnectorBase;
            dataDataPort.DisableIncompatiblePorts(this.GraphEditor, type);
            var copiedConnections = dataDataPort.EnumerateWireIds().ToArray();
            var portType = typeof(OutputDataPort<>).MakeGenericType(type);
            dataProperty.managedReferenceValue = System.Activator.CreateInstance(portType);

            using var _ = PortConnector.Get(dataProperty, out var outputPort);
            foreach (var outputConnection in copiedConnections)
                outputPort.ConnectWire(outputConnection, outputPort.PortType);
            dataProperty.serializedObject.ApplyModifiedProperties();
        }

        public override void GetSearchableTypes(System.Collections.Generic.HashSet<Type> searchTypes)
        {
            base.GetSearchableTypes(searchTypes);
            // Added unconditionally, so search can match this node by its embedded compute type.
            searchTypes.Add(typeof(GetVariableCompute));
        }
    }
}
