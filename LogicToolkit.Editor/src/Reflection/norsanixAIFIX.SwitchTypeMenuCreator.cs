/*
 * Offers a switch node entry in the creation menu when a wire is dragged from an output data port
 * whose type does not implement IList. AddMenus adds one item and attaches a context holding the
 * graph editor and the port's data type. When the node is created, that context stores the data
 * type in the node and builds a cases table closed over it. It then wires the dragged port to the
 * table's input port, through a convert node if needed.
 */
using System;
using UnityEditor;
using UnityEngine;
using LogicToolkit;
using LogicToolkit.Editors;
using PropertyDrawers;
using Metadata;
using Connectors;

namespace Reflection
{
    /// <summary>
    /// Creates switch nodes for the data type of the dragged data port.
    /// </summary>
    [CustomTypeMenuCreator(typeof(SwitchNode))]
    class SwitchTypeMenuCreator : TypeMenuCreator
    {
        /// <summary>
        /// Accepts only a port assignor on an output data port whose data type is not an IList.
        /// </summary>
        public override bool IsAcceptableAssignor(FieldAssignor fieldAssignor)
        {
            if (fieldAssignor is PortFieldAssignor portFieldAssignor)
            {
                PortConnector portConnector = portFieldAssignor.PortConnector;
                PortType portType = portFieldAssignor.PortType;

                if (portConnector is IDataPortConnector dataPortConnector)
                {
                    // Currently doesn't handle IList very well
                    if (LogicToolkit.TypeUtility.IsImplementedTo(typeof(System.Collections.Generic.IList<>), dataPortConnector.DataType) == false)
                    {
                        if (portType == PortType.Output)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        protected override bool AddMenus()
        {
            // These casts are not checked. AddMenus relies on BuildMenuAsync being called only
            // with an assignor that passed IsAcceptableAssignor, otherwise a null reference occurs
            // here.
            PortFieldAssignor fieldAssignor = FieldAssignor as PortFieldAssignor;
            IDataPortConnector dataPortConnector = fieldAssignor.PortConnector as IDataPortConnector;
			  Type dataType = dataPortConnector.DataType;

			  // Prepare name and tooltip.
			  TypeMenuEntry typeInfo = TypeMenuEntry.GetMenuInfo(Type);

			  // No need to check Connectable as Create node always can be assigned.

			  // Add "Assign to data port" menu item.
			  FieldMenuCreator connectItem = Menu.AddItem<FieldMenuCreator>(typeInfo.MenuCategory, Type);
			  // Type is the node type that BuildMenuAsync received.
			  connectItem.ItemType = Type;
			  connectItem.HelpUrl = typeInfo.MenuInfo.HelpUrl;
			  connectItem.Tooltip = typeInfo.MenuInfo.Description;
			  connectItem.Keywords = typeInfo.MenuInfo.Keywords;

			  // Handle node creation if data port was found.
			  connectItem.MenuContext = new SwitchMenuContext() { editor = GraphEditor, dataType = dataType };
			  connectItem.Icon = MemberIcons.IconForMember(Type);

			  // Always reports that an item was added.
			  return true;
        }

        private class SwitchMenuContext : ITypeMenuContext, IConnectPortToComponentContext
        {
            public GraphEditor editor;
            public Type dataType;

            public void OnCreated(SerializedProperty property)
            {
				  // The switch node's type field is set before the cases table is built.
				  SerializableTypeProperty typeProp = new SerializableTypeProperty(property.FindPropertyRelative(SwitchNode.TypeFieldName()));
				  typeProp.Value = dataType;

				  // For an int port this builds Internal.SwitchTable<int, T, OutputExecutePort>, where T is
				  // whatever InputFieldUtility returns for int.
				  Type concreteType = typeof(Internal.SwitchTable<,,>).MakeGenericType(dataType, InputFieldUtility.GetInputFieldType(dataType), typeof(OutputExecutePort));

				  var cases = property.FindPropertyRelative(SwitchNode.CasesFieldName());
				  // Any existing cases object is replaced by a new, empty table.
				  cases.managedReferenceValue = Activator.CreateInstance(concreteType);
            }

            public bool Connect(NodeEditor nodeEditor, SerializedProperty property, PortFieldAssignor portFieldAssignor)
            {
				  PortConnector fromPortConnector = portFieldAssignor.PortConnector;
				  PortType fromPortType = portFieldAssignor.PortType;
				  Vector2 nodePosition = portFieldAssignor.ConvertNodePos;

				  SerializedProperty casesProp = property.FindPropertyRelative(SwitchNode.CasesFieldName());

				  // The int instantiation is used only to read the input field's name, which
				  // assumes that name does not depend on the generic arguments.
				  SerializedProperty inputPortProp = casesProp.FindPropertyRelative(Internal.SwitchTable<int, InputField<int>, OutputExecutePort>.InputFieldName());
				  SerializedProperty portProp = InputFieldBaseProperty.GetInputPortProperty(inputPortProp);

				  using PooledObject<PortConnector> _ = PortConnector.Get(portProp, out PortConnector toPortConnector);

				  // The dragged port is checked against the input port of the new cases table.
				  if (fromPortConnector.IsConnectable(editor, portFieldAssignor.PortField.NodeEditor, nodeEditor, toPortConnector, fromPortType))
				  {
					  // It's connectable. Create node if requested.
					  editor.CreateConvertNodeIfNesessaryAndConnectWire(fromPortConnector, toPortConnector, nodePosition);
					  return true;
				  }

				  // If the ports cannot connect, no wire is created.
				  return false;
            }
        }
    }
}
