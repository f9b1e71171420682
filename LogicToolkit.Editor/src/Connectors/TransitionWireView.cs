/*
 * Renders a transition wire in the graph editor, coloring it from the play state and from the
 * wire's recent active history, and decides whether a dragged connection may attach. OnWireChanged
 * seeds isHot from the wire and subscribes ActiveChanged to its bool updates. ActiveChanged folds
 * the newest history entries into isHot and color, then calls RefreshGraphView, which chooses the
 * final color and either applies it at once or fades to it. CanConnect falls back from the base
 * check to IsValidWireConnection, which looks for execute wires reachable from both ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Blackboard.Data;
using LogicToolkit;
using LogicToolkit.Editors;
using Reflection;
using UnityEngine;

namespace Connectors
{
    [WireEditor(typeof(TransitionWire))]
    internal class TransitionWireView : PortTooltipController
    {
        /// <summary>
        /// Current wire color, white until play state or history changes it; RefreshGraphView fades
        /// from its old value to the new one.
        /// </summary>
        private Color color = Color.white;
        /// <summary>
        /// Whether the wire is currently active, seeded from the wire and then updated from the
        /// history.
        /// </summary>
        private bool isHot;

        protected override void OnWireChanged(Wire wire)
        {
            if (wire is not TransitionWire transitionWire)
            {
                return;
            }

            // Seeded before subscribing, so the first history callback compares against the wire's
            // real state rather than the default false.
            isHot = transitionWire.IsActive;
            BoolListenerRegistry.SubscribeToBools(transitionWire, ActiveChanged);
        }

        protected override void OnWireRemoved(Wire wire)
        {
            if (wire is not TransitionWire transitionWire)
            {
                return;
            }

            // Must mirror the subscription in OnWireChanged, or the handler keeps firing for a
            // wire that has left the graph.
            BoolListenerRegistry.UnsubscribeFromBools(transitionWire, ActiveChanged);
        }

        private void ActiveChanged(List<bool> history)
        {
            var changed = false;
            var oldHot = isHot;
            var start = Mathf.Max(history.Count - 2, 0); // we can skip most of the history, because we are only interested in the latest transitions
            // Example: history [false, true, false] with isHot false gives start 1; index 1 flips
            // isHot to true and colors green, index 2 flips it back to false without touching
            // color, so changed is true while isHot equals oldHot.
            for (var i = start; i < history.Count; i++)
            {
                var curHot = history[i];
                if (isHot == curHot)
                {
                    continue;
                }

                isHot = curHot;
                
                if (i != history.Count - 1) // if it is last, then it is not visited or executed yet
                {
                    if (isHot)
                    {
                        color = Color.green;
                    }
                    else
                    {
                        color = Color.gray;
                    }
                }

                changed = true;
            }
            
            if (changed)
            {
                // Redraws when no fade is running or when the net hot state differs from before;
                // in the example above, a running fade is left alone.
                if (!IsColorFading() || oldHot != isHot)
                {
                    RefreshGraphView();
                }
            }
        }

        /// <summary>
        /// Stopped gives white and hot gives green, both applied to DragWire at once; otherwise the
        /// wire fades from the previous color to gray.
        /// </summary>
        protected override void RefreshGraphView()
        {
            var oldColor = color;
            var changedColor = false;
            if (CurrentGraph.PlayState == PlayState.Stopped)
            {
                color = Color.white;
                changedColor = true;
            }
            else
            {
                if (isHot)
                {
                    color = Color.green;
                    changedColor = true;
                }
                else
                {
                    color = Color.gray;
                }
            }

            // Cancels any fade in progress before a new color is applied or a new fade begins.
            StopColorFade();

            if (changedColor)
            {
                DragWire.AccentColor = color;
            }
            else
            {
                StartColorFade(oldColor, color);
            }
        }

        /// <summary>
        /// Accepts anything the base accepts; otherwise it needs a connector at the other end and
        /// node editors for both ports, start being the output side, then defers to
        /// IsValidWireConnection.
        /// </summary>
        public override bool CanConnect(PortConnector newConnector, PortType draggedType, PortConnector otherConnector,
            Type wireType)
        {
            if (base.CanConnect(newConnector, draggedType, otherConnector, wireType))
            {
                return true;
            }

            if (otherConnector == null)
            {
                return false;
            }

            var start = draggedType == PortType.Output ? newConnector : otherConnector;
            var end = draggedType == PortType.Output ? otherConnector : newConnector;
            if (!EditorGraph.TryGetNodeEditorFromProperty(start.Property, out var from))
            {
                return false;
            }

            if (!EditorGraph.TryGetNodeEditorFromProperty(end.Property, out var to))
            {
                return false;
            }

            return IsValidWireConnection(to, end, from, start, this, wireType);
        }

        internal static bool IsValidWireConnection(NodeEditor source, PortConnector sourceConnector, NodeEditor destination,
            PortConnector destinationConnector, PortTooltipController newWire, Type wireType)
        {
            // Only ExecuteWire or TransitionWire drags can pass.
            if (wireType != typeof(ExecuteWire) && wireType != typeof(TransitionWire))
            {
                return false;
            }

            PortTooltipController targetValueExecute = null;
            // A wire that carries execute values is its own target; otherwise FindExecuteWire
            // searches from the output port's node, with the pooled set seeded with the input
            // port's node and released when the else block ends.
            if (newWire.PortValueType == typeof(ExecuteWire))
            {
                targetValueExecute = newWire;
            }
            else
            {
                var firstNodeStart = newWire.OutputPortField.NodeEditor;
                using var
                    targetValueSourcesPool =
                        UnityEngine.Pool.CollectionPool<HashSet<NodeEditor>, NodeEditor>.Get(out var targetValueSources);
                targetValueSources.Add(newWire.InputPortField.NodeEditor);
                targetValueExecute = TransitionalConnector.FindExecuteWire(firstNodeStart, null, false, targetValueSources, out _);
            }

            if (targetValueExecute != null)
            {
                // An ExecuteWire drag leaves dragValueExecute null, so with a non-null target the
                // inequality at the return holds and the result is true.
                var draggedWireIsExecute = wireType == typeof(ExecuteWire);
                PortTooltipController dragValueExecute = null;
                if (!draggedWireIsExecute)
                {
                    var firstNodeEnd = source;
                    using var
                        dragValueSourcesPool =
                            UnityEngine.Pool.CollectionPool<HashSet<NodeEditor>, NodeEditor>.Get(out var dragValueSources);
                    // A transition drag searches from source with an empty pooled set, and counts
                    // as execute only if a wire is found.
                    dragValueExecute = TransitionalConnector.FindExecuteWire(firstNodeEnd, null, false, dragValueSources, out _);
                    draggedWireIsExecute = dragValueExecute != null;
                }

                if (draggedWireIsExecute && dragValueExecute != targetValueExecute)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
