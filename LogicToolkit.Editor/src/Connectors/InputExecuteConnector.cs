/*
 * Decides whether this execute input connector can be edited. Beyond the base check, it is
 * editable while the graph is stopped. During play it is editable only if no connected execute
 * wire is still playing.
 */
#nullable enable

using LogicToolkit;
using LogicToolkit.Editors;

using Reflection;

namespace Connectors
{
	[RepeatableNodeEditor(typeof(InputExecutePort), true)]
	class InputExecuteConnector : TransitionalConnector
	{
		internal override bool IsEditorCompatible(GraphEditor graphEditor)
		{
			if (!base.IsEditorCompatible(graphEditor))
				return false;

			if (graphEditor.GetNodeGraph().PlayState == PlayState.Stopped)
				return true;

			foreach (long wireInstanceId in GetConnectedWireIds(PortType.Input))
			{
				if (graphEditor.TryGetWireEditor(wireInstanceId, out PortTooltipController? wireEditor) && wireEditor.CurrentWire is ExecuteWire executeWire && executeWire.GetPlayState() != PlayState.Stopped)
					return false;
			}
			return true;
		}
	}
}
