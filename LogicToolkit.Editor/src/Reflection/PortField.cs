/*
 * Two drop targets for wires dragged out of graph ports, both answering the IPortPositionProvider
 * calls that a PortWireDragger makes. PortElement is the visual of a single port. It starts drags
 * from its own port and, while another port's drag hovers over it, highlights the candidate wires.
 * On drop it asks the graph editor to connect the two connectors, with a convert node at their
 * midpoint when one is needed. PortDropLabel has no connection logic of its own: it forwards its
 * can-drop and drop decisions to delegates registered by its owner, and it reports where on its
 * edge a wire should end.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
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
	class PortElement : VisualElement, IPortFieldHost, IPortPositionProvider
    {
        readonly VisualElement divider;
		readonly PortField viewer;
		public VisualElement Highlight => divider;
		public PortField Port => viewer;

        public static readonly string PortClass = StringTable.GetString594();
        public static readonly string HighlightClass = PortClass + StringTable.GetString595();
        /// <summary>
        /// Holds the tooltip controllers shown for candidate wires during a hover, so they can be
        /// cleared on leave or drop; it is created on the first drag enter.
        /// </summary>
        private HashSet<PortTooltipController> wireSet;

        public PortElement(PortField viewer)
		{
			this.viewer = viewer;
			pickingMode = PickingMode.Position;
			AddToClassList(PortClass);
			divider = new VisualElement() { pickingMode = PickingMode.Ignore };
			divider.AddToClassList(HighlightClass);
			Add(divider);

            var dragger = new PortWireDragger(viewer);
            // While this port is being dragged, its highlight tint is reset to the style default;
            // when the drag ends, the tint returns to the connector's port color.
            dragger.AddActiveChangedHandler((isDragging) => 
            {
                if (isDragging)
                    divider.style.unityBackgroundImageTintColor = new StyleColor(StyleKeyword.Null);
                else
                    divider.style.unityBackgroundImageTintColor = new StyleColor(viewer.PortConnector.PortColor);
            });
			this.AddManipulator(dragger);

			this.AddManipulator(new ContextualMenuManipulator(BuildContextualMenu));
		}

		void BuildContextualMenu(ContextualMenuPopulateEvent evt)
		{
			var graphView = viewer.GetGraphView();
			if (graphView == null)
				return;

            var pc = viewer.PortConnector;
            var cType = pc.ConnectorPortType;

            // The refresh entry is added only when the connector can take wires. Its label depends
            // on whether multiple connections are allowed, and it is enabled only when a node is
            // connected.
            if (pc.HasConnectableWires(cType))
            {
                var name = pc.AllowsMultipleConnections(cType) ? L10n.Tr(StringTable.GetString593()) : L10n.Tr(StringTable.GetString592());
                var graphEditor = graphView.GetGraphEditor();

                evt.menu.AppendAction(name, action =>
                {
                    // The Update before and the ApplyModifiedProperties after make the refresh
                    // read the current serialized data and write its changes back to the
                    // serialized object.
                    graphEditor.GetGraphProperty().serializedObject.Update();
                    graphEditor.RefreshPortConnections(pc, cType);
                    graphEditor.GetGraphProperty().serializedObject.ApplyModifiedProperties();
                }, graphEditor.HasConnectedNode(pc, cType) ? DropdownMenuAction.Status.Normal : DropdownMenuAction.Status.Disabled);
            }

            // Stopping propagation keeps ancestor elements from adding their own entries to this
            // menu.
            evt.StopPropagation();
        }

        void IPortPositionProvider.OnDragEnter(PortWireDragger sender)
        {
            var srcPort = sender.PortField;
            var srcPortType = sender.PortType;
            if (wireSet == null)
                wireSet = new HashSet<PortTooltipController>();
            PortConnector output = null;
            PortConnector input = null;
            // Output and input are assigned by the side being dragged. Dragging from an input
            // makes this port the output end, and dragging from an output or a reroute makes it
            // the input end. OnDrop repeats the same mapping.
            switch (srcPortType)
            {
                case PortType.Input:
                    input = srcPort.PortConnector;
                    output = viewer.PortConnector;
                    break;
                case PortType.Output:
                case PortType.Reroute:
                    input = viewer.PortConnector;
                    output = srcPort.PortConnector;
                    break;
            }

            var valueType = PortConnector.FindSharedWireType(output, input);

            var graphEditor = viewer.GetGraphView().GetGraphEditor();

            // Candidates from both ends, with the shared wire type, are gathered into the single
            // wireSet.
            PortTooltipController.ConnectCandidates(graphEditor, valueType, output, PortType.Output, input, wireSet, sender);
            PortTooltipController.ConnectCandidates(graphEditor, valueType, input, PortType.Input, output, wireSet, sender);
        }

        void IPortPositionProvider.OnDrop(Vector2 mousePosition, PortWireDragger sender)
        {
            var srcPort = sender.PortField;
            var srcType = sender.PortType;
            PortTooltipController.ClearCandidates(wireSet);
            PortConnector output = null;
            PortConnector input = null;
            switch (srcType)
            {
                case PortType.Input:
                    input = srcPort.PortConnector;
                    output = viewer.PortConnector;
                    break;
                case PortType.Output:
                case PortType.Reroute:
                    input = viewer.PortConnector;
                    output = srcPort.PortConnector;
                    break;
            }
            var gv = viewer.GetGraphView();
            var aPos = gv.ResolvePortAnchor(srcPort); //position a
            var bPos = gv.ResolvePortAnchor(viewer); //position b
            // For example, anchors (0, 0) and (200, 40) put a needed convert node at (100, 20).
            var validPos = (aPos + bPos) * 0.5f; //center of ports
            gv.GetGraphEditor().CreateConvertNodeIfNesessaryAndConnectWire(output, input, validPos);
        }

        void IPortPositionProvider.OnDragLeave(PortWireDragger sender)
        {
            PortTooltipController.ClearCandidates(wireSet);
        }

        bool IPortPositionProvider.CanDrop(PortWireDragger sender)
        {
            var srcPort = sender.PortField;
            var srcType = sender.PortType;
            var pc = viewer.PortConnector;
            var gv = viewer.GetGraphView();
            // A drop is refused when this connector does not fit the current graph editor, or when
            // the source connector cannot connect to it across the two nodes' editors.
            if (!pc.IsEditorCompatible(gv.GetGraphEditor()))
                return false;
            if (!srcPort.PortConnector.IsConnectable(gv.GetGraphEditor(), srcPort.GetNodeView().GetEditor(), viewer.GetNodeView().GetEditor(), pc, srcType))
                return false;
            return true;
        }

        Type IPortPositionProvider.GetDropValueType(PortWireDragger sender)
        {
            return viewer.PortConnector.FieldType;
        }

        Vector2 IPortPositionProvider.GetPortPosition(Vector2 position, PortType portType)
        {
            // The wire always ends at the element's center, whatever position or port type is
            // passed in.
            return layout.size / 2f;
        }

        Vector2 IPortPositionProvider.GetDefaultOffset()
        {
            // Reroute ports get no offset; all other ports use the connector's right direction.
            return viewer.PortConnector.PortType == PortType.Reroute ? Vector2.zero : PortConnector.RightDirection;
        }

        bool IPortPositionProvider.IsExclusive(PortWireDragger sender)
        {
            return false;
        }

		bool IPortPositionProvider.TryGetPortColor(PortWireDragger sender, out Color color)
		{
            color = viewer.PortConnector.PortColor;
            return true;
		}
	}

    class PortDropLabel : Label, IPortPositionProvider
    {
        /// <summary>
        /// The delegates are multicast; when several filters are added, invoking canDropFilter
        /// returns only the last filter's result.
        /// </summary>
        Func<PortField, PortType, bool> canDropFilter;
        Action<PortField, PortType> dropHandler;
        public Type fieldType;

        public void AddCanDropFilter(Func<PortField, PortType, bool> filter)
        {
            canDropFilter += filter;
        }

        public void RemoveCanDropFilter(Func<PortField, PortType, bool> filter)
        {
            canDropFilter -= filter;
        }

        public void AddDropHandler(Action<PortField, PortType> handler)
        {
            dropHandler += handler;
        }

        public void RemoveDropHandler(Action<PortField, PortType> handler)
        {
            dropHandler -= handler;
        }

        UnityEngine.Vector2 IPortPositionProvider.GetDefaultOffset()
        {
            return PortConnector.RightDirection;
        }

        UnityEngine.Vector2 IPortPositionProvider.GetPortPosition(UnityEngine.Vector2 position, PortType srcType)
        {
            // A wire dragged from an input ends at the right edge and any other at the left edge,
            // centered vertically. For an input, a 120 by 20 label gives (120, 10). PortListView
            // places its convert node against the same edges.
            return new UnityEngine.Vector2(srcType == PortType.Input ? layout.width : 0, layout.height / 2);
        }

        Type IPortPositionProvider.GetDropValueType(PortWireDragger sender)
        {
            var srcPort = sender.PortField;
            var srcType = sender.PortType;
            Type type = fieldType;
            var assignor = new PortFieldAssignor { PortField = srcPort, PortType = srcType };
            FieldInfo field = assignor.FindAssignableField(type, null);
            // Descends through nested assignable fields, replacing a supported collection type
            // with its element type, until no field of the current type accepts the port. For
            // example, a type whose assignable field is a list of B ends at B if B has no such
            // field.
            while (field != null)
            {
                type = field.FieldType;
                if (Core.SerializableTypes.IsSupportedCollection(type))
                    type = TypeUtility.GetArrayOrListElementType(type);
                field = assignor.FindAssignableField(type, null);
            }
            return type;
        }

        bool IPortPositionProvider.CanDrop(PortWireDragger sender)
        {
            // With no filter registered, the label refuses every drop.
            return canDropFilter != null && canDropFilter(sender.PortField, sender.PortType);
        }

        void IPortPositionProvider.OnDragEnter(PortWireDragger sender) { }

        void IPortPositionProvider.OnDragLeave(PortWireDragger sender) { }

        void IPortPositionProvider.OnDrop(UnityEngine.Vector2 mousePosition, PortWireDragger sender)
        {
            // Handlers receive only the port and its side; the mouse position is not passed on.
            dropHandler?.Invoke(sender.PortField, sender.PortType);
        }

        bool IPortPositionProvider.IsExclusive(PortWireDragger sender)
        {
            return false;
        }

        bool IPortPositionProvider.TryGetPortColor(PortWireDragger sender, out UnityEngine.Color color)
        {
            // Returning false signals that the label has no color of its own; white only fills the
            // out parameter.
            color = UnityEngine.Color.white;
            return false;
        }
    }
}
