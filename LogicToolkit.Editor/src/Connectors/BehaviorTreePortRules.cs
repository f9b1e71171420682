using System;
using System.Collections.Generic;
using LogicToolkit;
using LogicToolkit.BehaviorTrees;
using LogicToolkit.Editors;
using Reflection;

namespace Connectors
{
	/// <summary>
	/// Port rule for behavior tree inputs: while playing, editing is only allowed when no connected wire is active.
	/// </summary>
	[RepeatableNodeEditor(typeof(InputBehaviorTreePort))]
	internal class InputBehaviorTreePortRule : WirePortConnector
	{
		internal override bool IsEditorCompatible(GraphEditor editor)
		{
			if (!base.IsEditorCompatible(editor))
				return false;
			// Outside play mode the port is always editable once the base check passes.
			if (editor.GetNodeGraph().PlayState == PlayState.Stopped)
				return true;
			// During play every connected wire is checked, and wires with no editor are skipped
			// rather than blocking edits.
			foreach (long wireId in GetConnectedWireIds(PortType.Input))
			{
				if (!editor.TryGetWireEditor(wireId, out PortTooltipController wireEditor))
					continue;
				// Any non-zero wire status counts as active and blocks editing.
				if (wireEditor.CurrentWire is BehaviorTreeWire wire && wire.State != 0)
					return false;
				// The input side also requires the wire's own input connector to allow editing.
				if (!wireEditor.InputPortConnector.IsEditorCompatible(editor))
					return false;
			}
			return true;
		}
	}
	/// <summary>
	/// Port rule for behavior tree outputs: keeps connected wires ordered by the vertical position of their targets.
	/// </summary>
	[RepeatableNodeEditor(typeof(OutputBehaviorTreePort))]
	internal class OutputBehaviorTreePortRule : WirePortConnector
	{
		internal override void OnEditorRefresh(GraphEditor editor)
		{
			SortPortsByPosition(editor);
		}
		/// <summary>
		/// Reorders the connected wires by the vertical position of their target ports.
		/// </summary>
		/// <returns><see langword="true"/> if any wire was moved.</returns>
		public bool SortPortsByPosition(GraphEditor editor)
		{
			long[] wireIds = GetConnectedWireIds(PortType);
			// Records each wire's original slot so the array can be permuted later with moves
			// instead of rebuilt.
			var originalIndices = new Dictionary<long, int>();
			for (int i = 0; i < wireIds.Length; i++)
			{
				originalIndices[wireIds[i]] = i;
			}
			Array.Sort(wireIds, (first, second) =>
			{
				// When either wire has no editor the pair compares equal, leaving its position to
				// the sort.
				if (!editor.TryGetWireEditor(first, out PortTooltipController firstEditor) || !editor.TryGetWireEditor(second, out PortTooltipController secondEditor))
					return 0;
				int firstY = firstEditor.InputPortField.GetNodeView().GetLayoutBounds().position.y;
				int secondY = secondEditor.InputPortField.GetNodeView().GetLayoutBounds().position.y;
				return firstY.CompareTo(secondY);
			});
			bool moved = false;
			// Each move pulls an element forward from source to target, shifting the entries
			// between them down one; tracked indices below source are bumped to match. Example:
			// original order A,B,C sorted to C,A,B moves index 2 to 0, after which A and B sit at
			// 1 and 2 and need no more moves.
			for (int target = 0; target < wireIds.Length; target++)
			{
				int source = originalIndices[wireIds[target]];
				if (source == target)
					continue;
				foreach (long wireId in wireIds)
				{
					if (originalIndices[wireId] < source)
						originalIndices[wireId]++;
				}
				ItemsProperty.MoveArrayElement(source, target);
				moved = true;
			}
			return moved;
		}
		internal override bool IsEditorCompatible(GraphEditor editor)
		{
			if (!base.IsEditorCompatible(editor))
				return false;
			if (editor.GetNodeGraph().PlayState == PlayState.Stopped)
				return true;
			// Unlike inputs, outputs only check wire status and not the connector at the other
			// end.
			foreach (long wireId in GetConnectedWireIds(PortType.Output))
			{
				if (!editor.TryGetWireEditor(wireId, out PortTooltipController wireEditor))
					continue;
				if (wireEditor.CurrentWire is BehaviorTreeWire wire && wire.State != 0)
					return false;
			}
			return true;
		}
	}
}
