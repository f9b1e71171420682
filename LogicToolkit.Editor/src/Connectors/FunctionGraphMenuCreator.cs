/*
 * Lists the function graphs that a field or port can reference: first those held by the edited
 * graph's controller, then every function graph asset in the project. A graph is listed only when
 * its type fits the target field type found through DerivedTypeRegistry. When the menu is not
 * connectable, a graph must also have a parameter that can connect to the dragged data port. Each
 * item carries a FunctionFieldAssignor that points at the graph by id or by asset.
 */
using Localization;
using LogicToolkit;
using LogicToolkit.Editors;
using PropertyDrawers;
using Reflection;
using System;
using UnityEditor;
using UnityEngine;

namespace Connectors
{
    class FunctionGraphMenuCreator : ComponentMenuCreator
    {
        /// <summary>
        /// Function field assignors are refused; all others are accepted.
        /// </summary>
        public override bool IsAcceptableAssignor(FieldAssignor fieldAssignor)
        {
            if (fieldAssignor is FunctionFieldAssignor)
            {
                return false;
            }

            return true;
        }

        internal static readonly string FunctionMenuPath = StringTable.GetString445();

        protected override bool AddMenus()
        {
            // t is the type of this menu type's target field; unless it is a FunctionGraphBase
            // type, no items are added.
            if (!DerivedTypeRegistry.TryGetTargetField(Type, out string _, out Type t) ||
                !typeof(FunctionGraphBase).IsAssignableFrom(t))
                return true;

            PortConnector portConnector = null;
            PortType portType = PortType.Input;
            if (FieldAssignor is PortFieldAssignor portFieldAssignor)
            {
                portConnector = portFieldAssignor.PortConnector;
                portType = portFieldAssignor.PortType;
            }

            IDataPortConnector dataPortConnector = portConnector as IDataPortConnector;
            // Without connectability a data port is required, because the type filter below reads
            // its data type; a non-data connector then yields an empty menu.
            if (!Connectable && dataPortConnector == null)
            {
                return true;
            }

            {
                var controller = GraphEditor.GetNodeGraph().LogicController;
                if (controller is not null)
                {
                    for (int i = 0; i < controller.FunctionGraphCount; i++)
                    {
                        var graph = controller.GetFunctionGraphAt(i);
                        if (graph is not FunctionGraphBase functionGraph)
                            continue;

                        var funcType = functionGraph.GetType();
                        if (funcType is null || !t.IsAssignableFrom(funcType))
                        {
                            continue;
                        }

                        // When not connectable, an int output port, for example, lists a graph
                        // only if its start node has a parameter that an int can connect to.
                        if (!Connectable && !IsMatchPortDataType(
                                dataPortConnector,
                                portType,
                                functionGraph))
                        {
                            continue;
                        }

                        string path = MenuPathUtility.Combine(FunctionMenuPath, graph.Name);
                        // Graphs inside the controller are referenced by id, and assets are
                        // referenced by the asset itself.
                        var graphReference = new Internal.FunctionGraphReference(graph.Id);
                        var assignor = new FunctionFieldAssignor
                        {
                            Editor = GraphEditor,
                            Function = graphReference,
                            TargetType = funcType,
                        };

                        var menuContext = new NodeMenuItem
                        {
                            Owner = assignor
                        };

                        AddMenuItem(path, menuContext);
                    }
                }

                foreach (var asset in AssetUtility.FindAssets<FunctionGraphAssetBase>(false))
                {
                    if (asset.GetGraph().GetManagedReference() is not FunctionGraphBase functionGraph)
                        continue;

                    var funcType = functionGraph.GetType();
                    if (funcType is null || !t.IsAssignableFrom(funcType))
                    {
                        continue;
                    }

                    if (!Connectable)
                    {
                        if (!IsMatchPortDataType(
                                dataPortConnector,
                                portType,
                                functionGraph))
                        {
                            continue;
                        }
                    }

                    string path = MenuPathUtility
                        .Combine(FunctionMenuPath, GraphAssetField.GetAssetLabel(asset));

                    var graphReference = new Internal.FunctionGraphReference(asset);
                    var assignor = new FunctionFieldAssignor
                    {
                        Editor = GraphEditor,
                        Function = graphReference,
                        TargetType = funcType,
                    };

                    var menuContext = new NodeMenuItem
                    {
                        Owner = assignor
                    };

                    // Asset items also get the asset's icon, and their label comes from
                    // GraphAssetField.
                    var item = AddMenuItem(path, menuContext);
                    item.Icon = GraphAssetField.GetAssetIcon(asset);
                }
            }

            return true;
        }

        /// <summary>
        /// Matching depends on direction. An output port feeds the graph's start-node parameters,
        /// so the port's type is the source. Otherwise the return-node parameters feed the port and
        /// are the source. One compatible parameter is enough; none, including an empty list,
        /// returns false.
        /// </summary>
        private static bool IsMatchPortDataType(
            IDataPortConnector dataPortConnector,
            PortType portType,
            FunctionGraphBase functionGraph)
        {
            Type dataType = dataPortConnector.DataType;
            if (portType == PortType.Output)
            {
                foreach (Internal.ArgumentBase parameter in functionGraph.GetStartNode()._Parameters)
                {
                    if (DataPortConnectorBase.CanConnectTypes(dataType, parameter.ValueType))
                    {
                        return true;
                    }
                }
            }
            else
            {
                foreach (Internal.ArgumentBase parameter in functionGraph.GetReturnNode()._Parameters)
                {
                    if (DataPortConnectorBase.CanConnectTypes(parameter.ValueType, dataType))
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
