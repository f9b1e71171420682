using System;
using Localization;
using LogicToolkit;
using LogicToolkit.Editors;
using Metadata;
using PropertyDrawers;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;

namespace Reflection
{
    /// <summary>
    /// Menu context for function component entries. OnCreated assigns Owner into a new node's
    /// property. Binding adds a lazily built link button that leads to the function's source, and
    /// unbinding detaches it. Connect scans the new component's ports and wires the first one the
    /// dragged port can connect to.
    /// </summary>
    internal class NodeMenuItem : ITypeMenuContext, IBindItem, IConnectPortToComponentContext
    {
        public FunctionFieldAssignor Owner;
        public const string MenuLinkClassName = "function-component-menu__link";
        /// <summary>
        /// Created on first bind and reused afterward. One instance exists per menu item.
        /// </summary>
        Button m_LinkButton = null;

        public void OnCreated(SerializedProperty property)
        {
            // Called through FieldMenuCreator.CreateNode. It assigns with no variable input and no
            // field filter.
            Type propertyType = property.managedReferenceValue.GetType();
            Owner.Assign(propertyType, property, false, null);
        }

        void IBindItem.OnBindItem(VisualElement element)
        {
            if (m_LinkButton == null)
            {
                m_LinkButton = new Button(OpenComponentSource);
                // Removes Unity's default button class so the link is not styled as a standard
                // button.
                m_LinkButton.RemoveFromClassList(Button.ussClassName);
                m_LinkButton.AddToClassList(StringTable.GetString342());

                Image image = new()
                {
                    scaleMode = ScaleMode.ScaleToFit,
                    image = MemberIcons.IconForName(StringTable.GetString542())
                };
                m_LinkButton.Add(image);

                m_LinkButton.AddToClassList(StringTable.GetString543());
            }

            // A VisualElement has only one parent, so adding the cached button to another element
            // moves it there.
            element.Add(m_LinkButton);

            // With an asset of its own the button pings the function's asset; without one it
            // selects the function graph by its id in the editor window.
            void OpenComponentSource()
            {
                if (Owner.Function.Asset != null)
                {
                    EditorGUIUtility.PingObject(Owner.Function.Asset);
                }
                else
                {
                    Owner.Editor.GetEditorWindow().SelectGraphById(Owner.Function.GraphId);
                }
            }
        }

        void IBindItem.OnUnbindItem(VisualElement element)
        {
            // Detaches without discarding the button, so the next bind reuses it.
            if (m_LinkButton != null)
                m_LinkButton.RemoveFromHierarchy();
        }

        /// <summary>
        /// Returns true once a wire has been made. Returns false when no port fits or the port
        /// array is empty, in which case FieldMenuCreator falls back to Assign.
        /// </summary>
        bool IConnectPortToComponentContext.Connect(NodeEditor nodeEditor, SerializedProperty property, PortFieldAssignor portFieldAssignor)
        {
            PortConnector sourcePortConnector = portFieldAssignor.PortConnector;
            PortType sourcePortType = portFieldAssignor.PortType;
            Vector2 convertNodePos = portFieldAssignor.ConvertNodePos;

            Type propertyType = property.managedReferenceValue.GetType();
            // The nested component block's field name depends on the concrete managed reference
            // type.
            string fieldName = DerivedTypeRegistry.GetTargetFieldName(propertyType);
            SerializedProperty componentBlock = property.FindPropertyRelative(fieldName);

            GraphEditor graphEditor = Owner.Editor;
            // A dragged output must land on an input, so this branch scans the component's input
            // arguments; the other branch scans its outputs.
            if (sourcePortType == PortType.Output)
            {
                SerializedProperty state = componentBlock.FindPropertyRelative(StringTable.GetString544());
                SerializedProperty inputFieldPorts = state.FindPropertyRelative(Internal.IdentifiedList<UniqueId, Core.InputArgument>.Label());
                for (int i = 0; i < inputFieldPorts.arraySize; i++)
                {
                    SerializedProperty inputFieldPort = inputFieldPorts.GetArrayElementAtIndex(i);
                    SerializedProperty inputProperty = inputFieldPort.FindPropertyRelative(StringTable.GetString128());
                    // Input ports sit inside the input property and are reached through a helper,
                    // whereas output properties are used directly as ports.
                    SerializedProperty inputPortProperty = InputFieldBaseProperty.GetInputPortProperty(inputProperty);
                    using PooledObject<PortConnector> scopedPool = PortConnector.Get(inputPortProperty, out PortConnector inputPortConnector);

                    // The first connectable port in array order wins. For example, if ports A and
                    // B both fit, A is wired. The pooled connector is returned when each iteration
                    // ends, including on an early return.
                    if (sourcePortConnector.IsConnectable(graphEditor,
                            portFieldAssignor.PortField.NodeEditor,
                            nodeEditor,
                            inputPortConnector,
                            sourcePortType))
                    {
                        // Wires are passed with the output first. That is why this call puts the
                        // source first and the later call puts the found output first.
                        graphEditor.CreateConvertNodeIfNesessaryAndConnectWire(sourcePortConnector, inputPortConnector, convertNodePos);
                        return true;
                    }
                }
            }
            else
            {
                SerializedProperty state = componentBlock.FindPropertyRelative(StringTable.GetString545());
                SerializedProperty outputFieldPorts = state.FindPropertyRelative(Internal.IdentifiedList<UniqueId, Core.OutputArgument>.Label());
                for (int i = 0; i < outputFieldPorts.arraySize; i++)
                {
                    SerializedProperty outputFieldPort = outputFieldPorts.GetArrayElementAtIndex(i);
                    SerializedProperty outputProperty = outputFieldPort.FindPropertyRelative(StringTable.GetString130());
                    using PooledObject<PortConnector> scopedPool = PortConnector.Get(outputProperty, out PortConnector outputPortConnector);

                    if (sourcePortConnector.IsConnectable(graphEditor,
                            portFieldAssignor.PortField.NodeEditor,
                            nodeEditor,
                            outputPortConnector,
                            sourcePortType))
                    {
                        graphEditor.CreateConvertNodeIfNesessaryAndConnectWire(outputPortConnector, sourcePortConnector, convertNodePos);
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
