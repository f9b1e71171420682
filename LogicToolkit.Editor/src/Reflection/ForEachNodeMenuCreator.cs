/*
 * Offers a ForEachNode when a list-typed output data port is dragged, and types the new node to
 * the list's element type. IsAcceptableAssignor admits only such ports, and AddMenus adds a single
 * item whose context records the element type. OnCreated builds the node's typed ports, and
 * Connect wires the dragged port to the node's input.
 */
using Connectors;
using Localization;
using LogicToolkit;
using LogicToolkit.Editors;
using Metadata;
using PropertyDrawers;
using System;
using System.Collections.Generic;

namespace Reflection
{
    [CustomTypeMenuCreator(typeof(ForEachNode))]
    class ForEachNodeMenuCreator : TypeMenuCreator
    {
        /// <summary>
        /// Accepts only an output port of a data connector whose type implements IList&lt;&gt;,
        /// such as List&lt;int&gt; or int[]. Everything else, including non-port assignors, is
        /// refused.
        /// </summary>
        public override bool IsAcceptableAssignor(FieldAssignor fieldAssignor)
        {
            if (fieldAssignor is PortFieldAssignor portFieldAssignor)
            {
                var connector = portFieldAssignor.PortConnector;
                var portType = portFieldAssignor.PortType;
                if (connector is IDataPortConnector dataPortConnector &&
                    TypeUtility.IsImplementedTo(typeof(IList<>), dataPortConnector.DataType) &&
                    portType == PortType.Output)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Relies on the assignor that IsAcceptableAssignor checked: the port's data type yields
        /// the element type, so List&lt;string&gt; gives string.
        /// </summary>
        protected override bool AddMenus()
        {
            var portFieldAssignor = FieldAssignor as PortFieldAssignor;
            var dataPortConnector = portFieldAssignor.PortConnector as IDataPortConnector;
            var baseT = TypeUtility.GetArrayOrListElementType(dataPortConnector.DataType);

            var info = TypeMenuEntry.GetMenuInfo(Type);
            FieldMenuCreator item = Menu.AddItem<FieldMenuCreator>(info.MenuCategory, Type);
            item.ItemType = Type;
            item.HelpUrl = info.MenuInfo.HelpUrl;
            item.Tooltip = info.MenuInfo.Description;
            item.Keywords = info.MenuInfo.Keywords;
            item.MenuContext = new ForEachNodeMenuContext {
                Editor = GraphEditor,
                ElementType = baseT,
            };
            item.Icon = MemberIcons.IconForMember(Type);
            return true;
        }

        private class ForEachNodeMenuContext : ITypeMenuContext, IConnectPortToComponentContext
        {
            public GraphEditor Editor;
            public Type ElementType;

            /// <summary>
            /// For element type E, stores E in the type field, gives the input port an
            /// InputDataPort&lt;IList&lt;E&gt;&gt; and gives the output port an
            /// OutputDataPort&lt;E&gt;. With int, the input takes IList&lt;int&gt; and the output
            /// yields int.
            /// </summary>
            public void OnCreated(
                UnityEditor.SerializedProperty property)
            {
                var inputDataPort = typeof(InputDataPort<>).MakeGenericType(
                    typeof(IList<>).MakeGenericType(ElementType));
                var tProperty = new SerializableTypeProperty(
                    property.FindPropertyRelative(
                        StringTable.GetString688()));
                tProperty.Value = ElementType;

                var inputProperty = property.FindPropertyRelative(
                    StringTable.GetString78());
                inputProperty.managedReferenceValue = Activator.CreateInstance(
                    inputDataPort);

                var outputDataPort = typeof(OutputDataPort<>).MakeGenericType(ElementType);

                var OutputProperty = property.FindPropertyRelative(
                    StringTable.GetString689());
                OutputProperty.managedReferenceValue = Activator.CreateInstance(
                    outputDataPort);
            }

            /// <summary>
            /// Connects the dragged port to the node's input port, the field OnCreated filled,
            /// inserting a convert node when needed. Returns false and leaves the ports unwired
            /// when they are not connectable.
            /// </summary>
            public bool Connect(
                NodeEditor nodeEditor,
                UnityEditor.SerializedProperty property,
                PortFieldAssignor portFieldAssignor)
            {
                PortConnector connector = portFieldAssignor.PortConnector;
                PortType portType = portFieldAssignor.PortType;
                var convertNodePos = portFieldAssignor.ConvertNodePos;

                UnityEditor.SerializedProperty IProperty = property.FindPropertyRelative(
                    StringTable.GetString78());

                // The pooled connector is released when the method returns.
                using var _ = PortConnector.Get(IProperty, out PortConnector fieldPort);
                if (connector.IsConnectable(
                    Editor,
                    portFieldAssignor.PortField.NodeEditor,
                    nodeEditor,
                    fieldPort,
                    portType))
                {
                    Editor.CreateConvertNodeIfNesessaryAndConnectWire(
                        connector, fieldPort, convertNodePos);
                    return true;
                }

                return false;
            }
        }
    }
}
