/*
 * Lets an execute output connector connect only when the base checks pass and the new wire would
 * not close a transition loop. During play it is editable only while its own port is stopped.
 */
#nullable enable

using LogicToolkit;
using LogicToolkit.Editors;
using LogicToolkit.Editors.Extensions;

using Reflection;

namespace Connectors
{
	[RepeatableNodeEditor(typeof(OutputExecutePort))]
	class OutputExecuteConnector : WirePortConnector
	{
		public override bool IsConnectable(GraphEditor graphEditor, NodeEditor ownerNodeEditor, NodeEditor targetNodeEditor, PortConnector portConnector, PortType portType)
		{
			if (!base.IsConnectable(graphEditor, ownerNodeEditor, targetNodeEditor, portConnector, portType))
				return false;

			// Check transition loop
			NodeEditor sourceNodeEditor = portType == PortType.Output ? ownerNodeEditor : targetNodeEditor;
			// The two ends are ordered so the output side is the source. When this connector is
			// the input side, the other connector and its node become the source.
			NodeEditor destinationNodeEditor = portType == PortType.Output ? targetNodeEditor : ownerNodeEditor;
			PortConnector sourcePortConnector = portType == PortType.Output ? this : portConnector;
			PortConnector destinationPortConnector = portType == PortType.Output ? portConnector : this;
			return !TransitionalConnector.WouldFormLoop(destinationNodeEditor, destinationPortConnector, sourceNodeEditor, sourcePortConnector);
		}

		internal override bool IsEditorCompatible(GraphEditor graphEditor)
		{
			if (!base.IsEditorCompatible(graphEditor))
				return false;

			if (graphEditor.GetNodeGraph().PlayState == PlayState.Stopped)
				return true;

			// A field value that is not an OutputExecutePort, such as null, leaves the connector
			// editable.
			return (SerializedPropertyExtensions.GetFieldValue<OutputExecutePort>(Property, FieldInfo) is not OutputExecutePort outputExecutePort) || outputExecutePort.PlayState == PlayState.Stopped;
		}
	}
}
