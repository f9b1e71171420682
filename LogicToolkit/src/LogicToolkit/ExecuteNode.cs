/*
 * Base for nodes that run under a GraphRunner: binding stores the runner and activates the node,
 * and Validate deactivates and unbinds it. It also keeps a serialized breakpoint flag and a
 * runtime hit flag whose changes are announced to subscribers. RunTransitionChain walks from an
 * output port along the first transition wire at each step, marking the wires active. It queues
 * the execute node it reaches on the runner, or asks the runner to exit when none is reached.
 */
using System;
using UnityEngine;
using UnityEngine.Pool;
using Internal;
using Core;
using EncodedStrings;

namespace LogicToolkit
{
    public abstract class ExecuteNode : ActivatableNode, IBindable
    {

        [SerializeField]
        InputExecutePort _InputPort = new InputExecutePort();
        internal static string GetInputPortFieldName() => nameof(_InputPort);

        [SerializeField]
        bool _BreakPoint = false;
        internal static string GetBreakPointFieldName() => nameof(_BreakPoint);
        bool _BreakPointEnabled = false;

        internal GraphRunner Runner;

        internal static string GetCategoryKey() => StringTable.GetString114();
        internal static string GetSearchKey() => StringTable.GetString115();

        GraphRunner IBindable.GetTarget()
        {
            return Runner;
        }

        /// <summary>
        /// The runner is set before IsActive so OnActivated in derived nodes can already use
        /// Runner.
        /// </summary>
        void IBindable.SetTarget(GraphRunner runner)
        {
            Runner = runner;
            IsActive = true;
        }

        void IBindable.Validate()
        {
            // Deactivating before clearing Runner lets OnDeactivated still reach the runner.
            IsActive = false;
            Runner = null;
        }

        internal bool HasBreakPoint() => _BreakPoint;
        internal bool IsBreakPointHit() => _BreakPointEnabled;

        private event Action<bool> BreakPointEnabledChanged;
        internal void AddBreakPointHitHandler(Action<bool> action)
        {
            BreakPointEnabledChanged += action;
        }
        internal void RemoveBreakPointHitHandler(Action<bool> action)
        {
            BreakPointEnabledChanged -= action;
        }

        internal void SetBreakPointHit(bool enabled)
        {
            _BreakPointEnabled = enabled;
            BreakPointEnabledChanged?.Invoke(enabled);
        }

        internal bool RunTransitionChain(IConnectablePort transitionPort, bool exitOnFailure = true)
        {
            // An inactive node never transitions; the call returns false without touching any
            // wire.
            if (!IsActive) return false;

            // The pooled list collects every wire on the path and goes back to the pool when the
            // method exits.
            using var _ = ListPool<TransitionWire>.Get(out var pathWires);

            IBindable next = null;
            var port = transitionPort;
            while (port != null)
            {
                TransitionWire activeWire = null;
                var connectedWireCount = port.ConnectedWiresCount;
                // Only the first connected TransitionWire is followed; later wires on the same
                // port are ignored.
                for (int i = 0; i < connectedWireCount; i++)
                {
                    if (port.GetConnectedWireAt(i) is not TransitionWire wire)
                        continue;
                    activeWire = wire;
                    break;
                }

                if (activeWire == null)
                {
                    break;
                }

                activeWire.IsActive = true;
                pathWires.Add(activeWire);

                // The connectable-port case is tested first and keeps the walk going; only
                // otherwise does an InputExecutePort end the walk at its node.
                if (activeWire.InputPort is IConnectablePort nextPort)
                {
                    port = nextPort;
                    continue;
                }
                else if (activeWire.InputPort is InputExecutePort inputExecute)
                {
                    next = inputExecute.Node as IBindable;
                    break;
                }
                else
                {
                    // Any other kind of input port ends the walk with no target.
                    port = null;
                }
            }

            var result = false;
            // A port with no wire, or a path that never reaches an execute node, leaves next null:
            // with exitOnFailure true the runner gets HandleExit(null) and the result is true,
            // with false the result is false.
            if (next != null)
            {
                Runner.QueueBlock(next);
                result = true;
            }
            else if (exitOnFailure)
            {
                Runner.HandleExit(null);
                result = true;
            }

            // The wires stay active only while the walk and the queueing run; all of them are
            // reset before returning.
            foreach (var wire in pathWires)
            {
                wire.IsActive = false;
            }
            return result;
        }

        /// <summary>
        /// Public entry for derived nodes, returning the same result as RunTransitionChain.
        /// </summary>
        public bool Transition(OutputTransitionPort transitionPort, bool exitOnFailure = true)
        {
            return RunTransitionChain(transitionPort, exitOnFailure);
        }

    }

}
