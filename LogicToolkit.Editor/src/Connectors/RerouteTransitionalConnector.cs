/*
 * Adds the transition-loop check to reroute connectors on transitional ports. It orders the two
 * ends by which one is the output before asking TransitionalConnector.WouldFormLoop.
 */
#nullable enable

using LogicToolkit;
using LogicToolkit.Editors;

using Reflection;

namespace Connectors
{
    [RepeatableNodeEditor(typeof(RerouteTransitionalPort), true)]
    class RerouteTransitionalConnector : RerouteConnector
    {
        public override bool IsConnectable(GraphEditor graphEditor, NodeEditor ownerNodeEditor, NodeEditor targetNodeEditor, PortConnector portConnector, PortType portType)
        {
            if (!base.IsConnectable(graphEditor, ownerNodeEditor, targetNodeEditor, portConnector, portType))
                return false;

            // Check transition loop
            NodeEditor sourceNodeEditor = portType == PortType.Output ? ownerNodeEditor : targetNodeEditor;
            NodeEditor destinationNodeEditor = portType == PortType.Output ? targetNodeEditor : ownerNodeEditor;
            PortConnector sourcePortConnector = portType == PortType.Output ? this : portConnector;
            PortConnector destinationPortConnector = portType == PortType.Output ? portConnector : this;
            // The result is negated because WouldFormLoop returns true when the wire must be
            // refused. When portType is Input, this connector is the destination and the other
            // connector is the source.
            return !TransitionalConnector.WouldFormLoop(destinationNodeEditor, destinationPortConnector, sourceNodeEditor, sourcePortConnector);
        }
    }
}
