/*
 * Edits a SetVariableAction. A variable picker sits in the header, and below it is an input field
 * built for the runtime type of the stored data value. When the variable's value type changes, the
 * data value is replaced by a new input-field object for that type, and the old input port's wires
 * are moved onto its port. A manipulator given the data property rebuilds the input field from
 * whatever value the property then holds, so the field follows a type picked later.
 */
using Connectors;
using Controls;
using Localization;
using LogicToolkit.Editors.Extensions;
using LogicToolkit.Editors.Nodes;
using Metadata;
using System.Linq;
using UnityEditor;
using UnityEngine.UIElements;

namespace LogicToolkit.Editors
{
    [CustomNodeComponentEditor(typeof(SetVariableAction))]
    class SetVariableActionEditor : NodeComponentEditor
    {
        /// <summary>
        /// Both fields are shared with the type-change handler; inputField is reassigned whenever
        /// it is rebuilt.
        /// </summary>
        SerializedProperty dataProperty;
        InputFieldElementBase inputField;

        protected override void SetupFields(SerializedProperty property, NodeContentContainer contentContainer)
        {
            var dataTypeProperty = property.FindPropertyRelative(SetVariableAction.GetVariablePropertyName());
            var currentDataProperty = property.FindPropertyRelative(SetVariableAction.DataPropertyName());
            var typeContainer = new VisualElement();

            var typeField = new VariableField(dataTypeProperty, StringTable.GetString0(), typeContainer);
            typeField.AddValueTypeChangedHandler(OndataTypeField_TypeSelectionChanged);

            var dataContainer = new VisualElement();
            dataProperty = currentDataProperty;
            // The data property must hold a non-null managed reference, because its runtime type
            // decides which input field is created.
            var currentDataType = currentDataProperty.managedReferenceValue.GetType();

            inputField = InputFieldElementUtility.CreateElement(currentDataProperty, currentDataType);
            inputField.ConfigureField(null, currentDataProperty);
            dataContainer.Add(inputField);

            typeField.AddManipulator(new PanelAttachManipulator(currentDataProperty, property =>
            {
                // The old field is removed before the new one is added, so the container holds one
                // field at a time.
                inputField.RemoveFromHierarchy();
                // This uses the type of the data currently held, including a type picked later.
                inputField = InputFieldElementUtility.CreateElement(currentDataProperty, currentDataProperty.managedReferenceValue.GetType());
                inputField.ConfigureField(null, currentDataProperty);
                dataContainer.Add(inputField);
            }));

            GetContentView().HeaderElement.GetContentContainer().Add(typeField);
            contentContainer.Add(typeContainer, FieldPlacement.Left);
            contentContainer.Add(dataContainer, FieldPlacement.Left);
        }

        void OndataTypeField_TypeSelectionChanged(System.Type type)
        {
            // Wires are read from the current input field's port before dataProperty is
            // overwritten below.
            var portConnector = inputField.PortField.PortConnector as DataPortConnectorBase;
            portConnector.DisableIncompatiblePorts(this.NodeEditor.GraphEditor, type);
            var copiedConnections = portConnector.EnumerateWireIds().ToArray();
            // Maps the variable's value type to an input field type, and a new instance of that
            // type becomes the data value.
            var inputFieldType = InputFieldUtility.GetInputFieldType(type);
            dataProperty.managedReferenceValue = System.Activator.CreateInstance(inputFieldType);
            // The key comes from InputFieldBase<int> and is used to find the port inside the newly
            // created data object.
            var dataPortProperty = dataProperty.FindPropertyRelative(InputFieldBase<int>.GetInputPortKey());
            
            // The handle is disposed at the end of the method, after the wires are reconnected and
            // the changes are applied.
            using var _ = PortConnector.Get(dataPortProperty, out var outputPort);
            foreach (var outputConnection in copiedConnections)
                outputPort.ConnectWire(outputConnection, outputPort.PortType);
            dataProperty.serializedObject.ApplyModifiedProperties();
        }
    }
}
