/*
 * Shows reroute nodes as small fixed-size collapsed nodes whose only content is a PortField bound
 * to the reroute's port property. The context menu adds an item that removes the reroute: each
 * wire on one side is reconnected to each wire on the other, then the node is deleted. The item is
 * enabled only when IsBypassAllowed permits it.
 */
using System;
using System.Linq;
using LogicToolkit.UnityEditorBridge;
using LogicToolkit.UnityEditorBridge.UIElements;
using UnityEngine;
using UnityEngine.UIElements;
using UnityEditor;
using UnityEditor.UIElements;
using Metadata;
using Localization;
using ComponentTypes;

namespace LogicToolkit.Editors
{
    /// <summary>
    /// RerouteNodeのエディタUIの定義です。
    /// </summary>
    [CustomNodeEditor(typeof(RerouteNode<>), true)]
    internal class RerouteNodeEditor : NodeEditor
    {
        /// <summary>
        /// Width and height in pixels, applied in OnInitializeView.
        /// </summary>
        public static readonly Vector2 DefaultSize = new Vector2(50f, 32f);
        private PortField portField;
        /// <summary>
        /// Runs during Initialize, before any binding. The configurable width mode set here makes
        /// BindNode force the collapsed state.
        /// </summary>
        private protected override void OnInitializeView()
        {
            base.OnInitializeView();

            SetCollapsed(true);
            GetNodeView().SetWidthMode(ResizeMode.Configurable);
            GetNodeView().SetFixedWidth(DefaultSize.x);
            GetNodeView().SetHeightMode(ResizeMode.Configurable);
            GetNodeView().SetFixedHeight(DefaultSize.y);
        }
        /// <summary>
        /// Replaces the base content completely, so no ordinary fields or component inspector
        /// appear. portField is kept for the remove action.
        /// </summary>
        public override VisualElement CreateElement()
        {
            SerializedProperty outputSource = NodeProperty.FindPropertyRelative(RerouteNode<ReroutePort>.RerouteKey());
            portField = new PortField(outputSource);
            portField.ConfigureField(StringTable.GetString0(), outputSource);
            portField.StretchToParentSize();
            return portField;
        }
        public override void OnContextualMenu(ContextualMenuPopulateEvent e)
        {
            base.OnContextualMenu(e);

            DropdownMenu menu = e.menu;
            // A separator is added only when earlier items exist, so the menu never starts with
            // one.
            if (0 < menu.MenuItems().Count)
            {
                menu.AppendSeparator();
            }
            menu.AppendAction(L10n.Tr(StringTable.GetString566()), OnMenuRemoveRerouteNode, GetValidInTerm);
        }
        /// <summary>
        /// For each wire on the input side and each on the output side, the graph editor connects
        /// the port found for the first wire with the port found for the second. Two incoming and
        /// three outgoing wires give six ConnectPorts calls. Deletion comes last, so the wire ids
        /// are read while the node still exists.
        /// </summary>
        private void OnMenuRemoveRerouteNode(DropdownMenuAction menuAction)
        {
            PortConnector input = portField.PortConnector;
            GraphView graphView = portField.GetGraphView();
            foreach (long inId in input.GetConnectedWireIds(PortType.Input))
            {
                graphView.FindPortsForConnection(inId, out PortField _, out PortField inPortField);
                var inPort = inPortField.PortConnector;
                foreach (long outId in input.GetConnectedWireIds(PortType.Output))
                {
                    graphView.FindPortsForConnection(outId, out PortField outPortField, out PortField _);
                    PortConnector output = outPortField.PortConnector;

                    graphView.GetGraphEditor().ConnectPorts(inPort, output);
                }
            }
            // このNodeは不要なので削除する。
            graphView.GetGraphEditor().DeleteNodes(new long[] { Id });
        }
        private DropdownMenuAction.Status GetValidInTerm(DropdownMenuAction menuAction)
        {
            return (IsBypassAllowed()) ? (DropdownMenuAction.Status.Normal) : (DropdownMenuAction.Status.Disabled);
        }
    }
}
