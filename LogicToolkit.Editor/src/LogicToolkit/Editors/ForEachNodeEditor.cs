/*
 * Builds the content of a for-each node on top of the execute node editor: a type field for the
 * element type, then the list input and element output port fields, then the remaining properties.
 * Choosing a new type swaps the list port for an input port of IList of that type and the element
 * port for an output port of that type. It then disconnects the replaced ports, applies the change
 * and rebuilds the fields. Clearing the type removes both ports.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.UIElements;

namespace LogicToolkit.Editors {

    [CustomNodeEditor(typeof(ForEachNode))]
    class ForEachNodeEditor : ExecuteNodeEditor {

        SerializedProperty dataTypeProperty;

        SerializedProperty inputProperty;

        SerializedProperty outputProperty;

        NodeContentContainer content;

        PortField inputField;

        PortField outputField;

        public override VisualElement CreateElement() {
            // These three properties get their own fields, so they are ignored; otherwise the
            // generic property pass would draw them a second time.
            dataTypeProperty = NodeProperty.FindPropertyRelative(ForEachNode.ElementTypeFieldName);
            AddIgnoreProperty(dataTypeProperty.propertyPath);
            inputProperty = NodeProperty.FindPropertyRelative(ForEachNode.ListFieldName);
            AddIgnoreProperty(inputProperty.propertyPath);
            outputProperty = NodeProperty.FindPropertyRelative(ForEachNode.ElementFieldName);
            AddIgnoreProperty(outputProperty.propertyPath);

            content = new NodeContentContainer();

            SerializableTypeField typeField = new SerializableTypeField();
            typeField.ConfigureField(default, dataTypeProperty);
            typeField.BindProperty(dataTypeProperty);
            typeField.RegisterValueChangedCallback(HandleTypeChanged);
            content.AddField(dataTypeProperty, typeField);

            // Adds port fields only for ports that already exist, so a node with no type chosen
            // shows none.
            UpdatePortFields();

            content.AddPropertyFields(NodeProperty, true, ignoredProperties.ToArray());

            content.BuildFields();

            // The inspector and node content style classes are added only when the node view has a
            // non-default width mode.
            if (GetNodeView().GetWidthMode() != default(ResizeMode)) {
                content?.AddToClassList(InspectorElement.ussClassName);
                content?.AddToClassList(NodeEditor.contentClassName);
            }
            return content;
        }

        void UpdatePortFields() {

            // Old fields leave both the visual tree and the container's field list before new ones
            // are made, so a rebuild never keeps a stale port field.
            if (inputField != null) {
                inputField.RemoveFromHierarchy();
                content.RemoveField(inputField);
                inputField = null;
            }

            if (outputField != null) {
                outputField.RemoveFromHierarchy();
                content.RemoveField(outputField);
                outputField = null;
            }

            if (inputProperty.managedReferenceValue != null) {
                inputField = new PortField(inputProperty, null);
                inputField.ConfigureField(default, inputProperty);
                content.AddField(inputProperty, inputField);
            }
            if (outputProperty.managedReferenceValue != null) {
                outputField = new PortField(outputProperty, null);
                outputField.ConfigureField(default, outputProperty);
                content.AddField(outputProperty, outputField);
            }

        }

        void HandleTypeChanged(ChangeEvent<SerializableType> evt) {
            Type newType = evt.newValue.Type;
            Type oldType = evt.previousValue.Type;

            if (oldType != newType) {

                object newInput = inputProperty.managedReferenceValue;
                object newOutput = outputProperty.managedReferenceValue;

                if (newType != null) {

                    // For newType int, this is InputDataPort<IList<int>>, and the output below is
                    // OutputDataPort<int>.
                    Type inputType = typeof(InputDataPort<>).MakeGenericType(typeof(IList<>).MakeGenericType(newType));

                    // An existing port of exactly that type is kept with its connections; a
                    // missing port or one of any other type is replaced by a new instance.
                    if (inputProperty.managedReferenceValue == null || inputProperty.managedReferenceValue.GetType() != inputType) {
                        newInput = Activator.CreateInstance(inputType);
                    }

                    Type outputType = typeof(OutputDataPort<>).MakeGenericType(newType);

                    if (outputProperty.managedReferenceValue == null || outputProperty.managedReferenceValue.GetType() != outputType) {
                        newOutput = Activator.CreateInstance(outputType);
                    }

                } else {

                    newInput = null;
                    newOutput = null;

                }

                bool changed = false;

                // This is a reference comparison, so a kept port is the same instance and counts
                // as no change.
                if (inputProperty.managedReferenceValue != newInput) {
                    if (inputField != null) {
                        // The old port's connections are dropped before its object is replaced.
                        inputField.Disconnect();
                    }
                    inputProperty.managedReferenceValue = newInput;
                    changed = true;
                }
                if (outputProperty.managedReferenceValue != newOutput) {
                    if (outputField != null) {
                        outputField.Disconnect();
                    }
                    outputProperty.managedReferenceValue = newOutput;
                    changed = true;
                }

                if (changed) {
                    // Changes are applied before the fields are rebuilt, so the new fields read
                    // the new port objects.
                    NodeProperty.serializedObject.ApplyModifiedProperties();
                    UpdatePortFields();
                    content.BuildFields();
                }

            }
        }
    }

}
