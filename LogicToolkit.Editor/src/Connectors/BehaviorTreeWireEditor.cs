/*
 * Keeps a behavior-tree wire's flow indicator color in step with the tree state the wire carries.
 * When a BehaviorTreeWire is attached, its state is cached and UpdateComputedState is subscribed
 * to its state notifications; removal unsubscribes the same handler. Each notification updates
 * currentState, and RefreshGraphView maps that state to a color. The color is set at once for
 * active states and faded in for idle ones. currentState also decides whether the wire may be
 * edited in play mode.
 */
using LogicToolkit;
using LogicToolkit.BehaviorTrees;
using LogicToolkit.Editors;
using Controls;
using Reflection;
using System.Collections.Generic;
using UnityEngine;

namespace Connectors
{
    /// <summary>
    /// Editor for BehaviorTreeWire. Uses a colored flow indicator to show BehaviorTreeState.
    /// </summary>
    [WireEditor(typeof(BehaviorTreeWire))]
    internal class BehaviorTreeWireEditor : PortTooltipController
    {
        /// <summary>
        /// Last state read from the wire or from notifications; it drives the color mapping and
        /// CanEditInPlayMode.
        /// </summary>
        private BehaviorTreeState currentState;
        /// <summary>
        /// Starts white, the color RefreshGraphView uses while the graph is stopped; it is also the
        /// start color of each fade.
        /// </summary>
        private Color flowIndicatorColor = Color.white;

        public BehaviorTreeWireEditor()
        {
        }

        protected override void OnWireChanged(Wire wire)
        {
            // Other wire types are ignored, so nothing is cached or subscribed for them.
            var behaviorTreeWire = wire as BehaviorTreeWire;
            if (behaviorTreeWire != null)
            {
                currentState = behaviorTreeWire.State;
                BehaviorTreeWireEvents.SubscribeBehaviorTree(behaviorTreeWire, UpdateComputedState);
            }
        }

        protected override void OnWireRemoved(Wire wire)
        {
            var behaviorTreeWire = wire as BehaviorTreeWire;
            if (behaviorTreeWire != null)
            {
                // Passes the same method group that was subscribed; delegates built from the same
                // instance method compare equal, so this removes that handler.
                BehaviorTreeWireEvents.UnsubscribeBehaviorTree(behaviorTreeWire, UpdateComputedState);
            }
        }

        public override bool CanEditInPlayMode()
        {
            // In play mode the wire is editable only when the base allows it and the state is
            // Stopped.
            return base.CanEditInPlayMode() && currentState == BehaviorTreeState.Stopped;
        }

        private void UpdateComputedState(List<BehaviorTreeState> computedStates)
        {
            bool shouldUnregisterComputedStates = false;
            BehaviorTreeState originalState = currentState;
            // Only the last two entries are examined. For 5 states, i runs 3 and 4; for a single
            // entry, i starts at 0.
            for (var i = Mathf.Max(computedStates.Count - 2, 0); i < computedStates.Count; i++)
            {
                var finalState = computedStates[i];
                if (currentState == finalState)
                {
                    continue;
                }

                currentState = finalState;
                // Only the second-to-last entry sets the color here; the last entry updates
                // currentState alone, and RefreshGraphView picks its color.
                if (i != computedStates.Count - 1)
                {
                    switch (currentState)
                    {
                        // Show the flow indicator in different colors based on each state.
                        case BehaviorTreeState.Stopped:
                            flowIndicatorColor = Color.gray;
                            break;
                        case BehaviorTreeState.Paused:
                            flowIndicatorColor = Color.yellow;
                            break;
                        case BehaviorTreeState.Running:
                            flowIndicatorColor = Color.cyan;
                            break;
                        case BehaviorTreeState.Success:
                            flowIndicatorColor = Color.green;
                            break;
                        case BehaviorTreeState.Failure:
                            flowIndicatorColor = Color.red;
                            break;
                    }
                }

                shouldUnregisterComputedStates = true;
            }

            if (shouldUnregisterComputedStates)
            {
                // Refreshes when no fade is running or the net state changed. For example, Running
                // with [Success, Running] passes through Success and back, so originalState equals
                // currentState and a running fade is left alone.
                if (!IsColorFading() || originalState != currentState)
                {
                    RefreshGraphView();
                }
            }
        }

        protected override void RefreshGraphView()
        {
            // Taken before remapping so that a fade starts from the color shown now.
            var previousColor = flowIndicatorColor;
            var isRunning = false;
            // A stopped graph shows white whatever currentState holds.
            if (CurrentGraph.PlayState == PlayState.Stopped)
            {
                flowIndicatorColor = Color.white;
            }
            else
            {
                switch (currentState)
                {
                    // Show the flow indicator in different colors based on each state.
                    case BehaviorTreeState.Stopped:
                        flowIndicatorColor = Color.gray;
                        break;
                    case BehaviorTreeState.Paused:
                        flowIndicatorColor = Color.yellow;
                        break;
                    case BehaviorTreeState.Running:
                        flowIndicatorColor = Color.cyan;
                        isRunning = true;
                        break;
                    case BehaviorTreeState.Success:
                        flowIndicatorColor = Color.green;
                        isRunning = true;
                        break;
                    case BehaviorTreeState.Failure:
                        flowIndicatorColor = Color.red;
                        isRunning = true;
                        break;
                }
            }

            // Any fade is stopped first. Running, Success and Failure then set the accent color at
            // once, while Stopped, Paused and a stopped graph fade from previousColor.
            StopColorFade();

            if (isRunning)
            {
                DragWire.AccentColor = flowIndicatorColor;
            }
            else
            {
                StartColorFade(previousColor, flowIndicatorColor);
            }
        }
    }
}
