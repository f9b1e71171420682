/*
 * An input port that reads the combined state of its signal wires through
 * SignalStates.GetSignalState and counts as true only when that state is On, so Off and Unset both
 * give false. It also switches its connected wires active or inactive and calls
 * NotifyOutputRefresh on each signal wire, as the signal nodes do on activation, deactivation and
 * after evaluating.
 */
using Core;
using Internal;
using LogicToolkit;
using LogicToolkit.StateMachines;
using System;

namespace LogicToolkit.StateMachines
{
    /// <summary>Internal use only.</summary>
    [Serializable]
    [AllowedWireTypes(new Type[] { typeof(SignalWire) })]
    [UssClass("signal-port")]
    internal class InputSignalPort : TransitionalPort, IEvaluator, IConnectablePort2, IInputPort
    {
        public SignalState ReadSignalState()
        {
            return SignalStates.GetSignalState(this);
        }

        public bool Evaluate()
        {
            return (ReadSignalState() == SignalState.On);
        }

        internal void ActivateWires()
        {
            for (var i = 0; i < ConnectedWiresCount; i++)
            {
                if (GetConnectedWireAt(i) is not SignalWire eachWire)
                {
                    continue;
                }
                eachWire.IsActive = true;
            }
        }

        internal void DeactivateWires()
        {
            for (var i = 0; i < ConnectedWiresCount; i++)
            {
                // Deactivation matches any IActivatable wire, while activation and refresh touch
                // only SignalWire instances.
                if (GetConnectedWireAt(i) is not IActivatable eachWire)
                {
                    continue;
                }
                eachWire.IsActive = false;
            }
        }

        public void ResetWires()
        {
            for (var i = 0; i < ConnectedWiresCount; i++)
            {
                if (GetConnectedWireAt(i) is not SignalWire eachWire)
                {
                    continue;
                }
                eachWire.NotifyOutputRefresh();
            }
        }
    }
}
