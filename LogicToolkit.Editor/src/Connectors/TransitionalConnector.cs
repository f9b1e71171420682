/*
 * Decides whether a new wire between transitional ports must be refused because it would close a
 * loop through execute and transitional wires. IsConnectable orders the two ends into source and
 * destination and calls WouldFormLoop. WouldFormLoop walks from each end with FindExecuteWire,
 * collecting the nodes reached into pooled sets, and may then call IsTransitionLoop to follow
 * input wires further upstream. Pooled stacks and sets go back to their pools when each using
 * scope ends.
 */
#nullable enable

using LogicToolkit;
using LogicToolkit.Editors;

using Reflection;

using System;
using System.Collections.Generic;

using UnityEngine.Pool;

namespace Connectors
{
	[RepeatableNodeEditor(typeof(TransitionalPort), true)]
	class TransitionalConnector : WirePortConnector
	{
		/// <summary>
		/// Iterative depth-first walk from nodeEditor over transitional wires, skipping
		/// portConnector. A node entered while searching outputs follows both its output and input
		/// wires, while a node reached through an input wire follows inputs only, so an upstream
		/// branch never turns back downstream. Every node reached is added to visitedNodeEditors
		/// for the caller. Returns the last execute input wire met and counts all of them in
		/// executeConnectionCount; with none it returns null and 0.
		/// </summary>
		internal static PortTooltipController? FindExecuteWire(NodeEditor nodeEditor, PortConnector portConnector, bool searchOutput, HashSet<NodeEditor> visitedNodeEditors, out int executeConnectionCount)
		{
			executeConnectionCount = 0;
			using var pooledObject = Internal.StackPool<(NodeEditor, bool)>.RentPooled(out Stack<(NodeEditor, bool)> nodeEditorStack);
			nodeEditorStack.Push((nodeEditor, searchOutput));
			visitedNodeEditors.Add(nodeEditor);
			PortTooltipController? executeWireEditor = null;

			while (nodeEditorStack.Count > 0)
			{
				(NodeEditor currentNodeEditor, bool currentSearchOutput) = nodeEditorStack.Pop();
				for (int i = 0; i < currentNodeEditor.GetNodeView().GetPortCount(); ++i)
				{
					PortField connectorElement = currentNodeEditor.GetNodeView().GetPort(i);

					// Skips the port being connected; the reference comparison can only match on
					// the start node.
					if (ReferenceEquals(portConnector, connectorElement.PortConnector))
						continue;

					Type portFieldType = connectorElement.PortConnector.FieldType;
					if (typeof(TransitionalPort).IsAssignableFrom(portFieldType) || typeof(RerouteTransitionalPort).IsAssignableFrom(portFieldType))
					{
						if (currentSearchOutput)
						{
							long[] outputWiresInstanceIds = connectorElement.PortConnector.GetConnectedWireIds(PortType.Output);

							// Gather output ports field and push into stack to be added for searching
							for (int j = 0; j < outputWiresInstanceIds.Length; ++j)
							{
								long outputWireInstanceId = outputWiresInstanceIds[j];
								if (currentNodeEditor.GraphEditor.TryGetWireEditor(outputWireInstanceId, out PortTooltipController? wireEditor) && typeof(TransitionalWire).IsAssignableFrom(wireEditor.PortValueType))
								{
									PortField destinationPortField = wireEditor.InputPortField;
									// HashSet.Add returns false for a node already visited, so
									// cycles in the wiring are not walked again.
									if (visitedNodeEditors.Add(destinationPortField.GetNodeView().GetEditor()))
										nodeEditorStack.Push((destinationPortField.GetNodeView().GetEditor(), true));
								}
							}
						}
						
						long[] inputWiresInstanceIds = connectorElement.PortConnector.GetConnectedWireIds(PortType.Input);

						// Gather input ports field and push into stack to be added for searching
						for (int j = 0; j < inputWiresInstanceIds.Length; ++j)
						{
							long inputWireInstanceId = inputWiresInstanceIds[j];
							if (currentNodeEditor.GraphEditor.TryGetWireEditor(inputWireInstanceId, out PortTooltipController? wireEditor))
							{
								// Find execute wire
								if (typeof(ExecuteWire).IsAssignableFrom(wireEditor.PortValueType))
								{
									// A later execute wire overwrites an earlier one, so only the
									// count shows that there was more than one.
									executeWireEditor = wireEditor;

									++executeConnectionCount;
								}
								else if (typeof(TransitionalWire).IsAssignableFrom(wireEditor.PortValueType))
								{
									PortField sourcePortField = wireEditor.OutputPortField;
									if (visitedNodeEditors.Add(sourcePortField.GetNodeView().GetEditor()))
										nodeEditorStack.Push((sourcePortField.GetNodeView().GetEditor(), false));
								}
							}
						}
					}
				}
			}

			return executeWireEditor;
		}

		/// <summary>
		/// Returns true when nodeEditor, or any node reached by following execute or transitional
		/// input wires upstream from it, is in nodeEditors. Unlike FindExecuteWire, it excludes no
		/// port and never follows output wires.
		/// </summary>
		static bool IsTransitionLoop(NodeEditor nodeEditor, HashSet<NodeEditor> nodeEditors)
		{
			if (nodeEditors.Contains(nodeEditor))
				return true;

			using var pooledObject = Internal.StackPool<NodeEditor>.RentPooled(out Stack<NodeEditor> nodeEditorStack);
			using var hashSetPooledObject = CollectionPool<HashSet<NodeEditor>, NodeEditor>.Get(out HashSet<NodeEditor> visitedNodeEditors);
			nodeEditorStack.Push(nodeEditor);
			visitedNodeEditors.Add(nodeEditor);
			while (nodeEditorStack.Count > 0)
			{
				NodeEditor currentNodeEditor = nodeEditorStack.Pop();
				for (int i = 0; i < currentNodeEditor.GetNodeView().GetPortCount(); ++i)
				{
					PortField connectorElement = currentNodeEditor.GetNodeView().GetPort(i);

					Type portFieldType = connectorElement.PortConnector.FieldType;
					if (typeof(TransitionalPort).IsAssignableFrom(portFieldType) || typeof(RerouteTransitionalPort).IsAssignableFrom(portFieldType))
					{
						long[] inputWiresInstanceIds = connectorElement.PortConnector.GetConnectedWireIds(PortType.Input);
						for (int j = 0; j < inputWiresInstanceIds.Length; ++j)
						{
							long inputWireInstanceId = inputWiresInstanceIds[j];
							if (currentNodeEditor.GraphEditor.TryGetWireEditor(inputWireInstanceId, out PortTooltipController? wireEditor))
							{
								if (typeof(ExecuteWire).IsAssignableFrom(wireEditor.PortValueType) || typeof(TransitionalWire).IsAssignableFrom(wireEditor.PortValueType))
								{
									PortField sourcePortField = wireEditor.OutputPortField;
									NodeEditor sourceNodeEditor = sourcePortField.GetNodeView().GetEditor();
									if (nodeEditors.Contains(sourceNodeEditor))
										return true;
									if (visitedNodeEditors.Add(sourceNodeEditor))
										nodeEditorStack.Push(sourceNodeEditor);
								}
							}
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Returns true when the wire from sourcePortConnector to destinationPortConnector must be
		/// refused. For example, a transitional wire whose source chain already counts two execute
		/// inputs is refused at once. If neither side finds an execute wire, a transitional wire is
		/// allowed.
		/// </summary>
		public static bool WouldFormLoop(NodeEditor destinationNodeEditor, PortConnector destinationPortConnector, NodeEditor sourceNodeEditor, PortConnector sourcePortConnector)
		{
			// Check transition loop
			Type portConnectorType = PortConnector.FindSharedWireType(destinationPortConnector, sourcePortConnector);
			bool executeWire = portConnectorType == typeof(ExecuteWire);

			// Trace dependencies
			using var pooledHashSetObject = CollectionPool<HashSet<NodeEditor>, NodeEditor>.Get(out HashSet<NodeEditor> downstreamNodeEditors);
			PortTooltipController? executeWireEditor = FindExecuteWire(sourceNodeEditor, sourcePortConnector, true, downstreamNodeEditors, out int executeConnectionCount);
			if (executeWireEditor != null)
			{
				if (executeWire)
				{
					// An execute wire into a chain that already has one is allowed when the source
					// port reports ExecuteWire as connectable on its input side. It is also
					// allowed when the destination port already holds that same execute wire as an
					// output; otherwise it is refused.
					if (sourcePortConnector.IsTypeConnectable(PortType.Input, typeof(ExecuteWire)))
						return false;

					if (destinationPortConnector.ContainsWire(PortType.Output, executeWireEditor.ManagedReferenceId))
						return false;

					return true;
				}
				else
				{
					// A transitional wire into a chain already fed by two or more execute wires is
					// refused without the upstream walk.
					if (executeConnectionCount >= 2)
						return true;
				}
			}

			using var pooledNodeEditorObject = CollectionPool<HashSet<NodeEditor>, NodeEditor>.Get(out HashSet<NodeEditor> upstreamNodeEditors);
			// This walk from the destination follows input wires only, so upstreamNodeEditors
			// holds the destination and its ancestors.
			PortTooltipController? upstreamExecuteWireEditor = FindExecuteWire(destinationNodeEditor, destinationPortConnector, false, upstreamNodeEditors, out int _);

			if (executeWireEditor != null)
			{
				if (upstreamExecuteWireEditor != null)
					return !ReferenceEquals(upstreamExecuteWireEditor, executeWireEditor);

				PortField sourcePortField = executeWireEditor.OutputPortField;
				// When only the downstream side has an execute wire, the wire is refused if the
				// node emitting it, or any ancestor of that node, is already upstream of the
				// destination.
				return IsTransitionLoop(sourcePortField.GetNodeView().GetEditor(), upstreamNodeEditors);
			}

			if (upstreamExecuteWireEditor != null)
			{
				// Hierarchy checking
				PortField sourcePortField = upstreamExecuteWireEditor.OutputPortField;
				NodeEditor upstreamNodeEditor = sourcePortField.GetNodeView().GetEditor();
				// This mirrors the case above: the wire is refused if the node emitting the
				// upstream execute wire, or its ancestors, was reached by the walk from the
				// source.
				return IsTransitionLoop(upstreamNodeEditor, downstreamNodeEditors);
			}

			if (!executeWire)
				return false;

			// With no execute wire on either side, an execute wire is refused when any node is
			// both upstream of the destination and reached from the source.
			foreach (NodeEditor nodeEditor in upstreamNodeEditors)
			{
				if (downstreamNodeEditors.Contains(nodeEditor))
					return true;
			}

			return false;
		}
		
		public override bool IsConnectable(GraphEditor graphEditor, NodeEditor ownerNodeEditor, NodeEditor targetNodeEditor, PortConnector portConnector, PortType portType)
		{
			if (!base.IsConnectable(graphEditor, ownerNodeEditor, targetNodeEditor, portConnector, portType))
				return false;

			// Check transition loop
			NodeEditor sourceNodeEditor = portType == PortType.Output ? ownerNodeEditor : targetNodeEditor;
			NodeEditor destinationNodeEditor = portType == PortType.Output ? targetNodeEditor : ownerNodeEditor;
			PortConnector sourcePortConnector = portType == PortType.Output ? this : portConnector;
			PortConnector destinationPortConnector = portType == PortType.Output ? portConnector : this;
			return !WouldFormLoop(destinationNodeEditor, destinationPortConnector, sourceNodeEditor, sourcePortConnector);
		}
	}
}
