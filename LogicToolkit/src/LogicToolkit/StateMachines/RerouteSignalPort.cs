/*
 * Pass-through port: incoming signal wires are combined into one state, which is sent on along the
 * outgoing wires. Activation and commits travel back to the wires that feed it.
 */
using System;
using Core;
using Internal;

namespace LogicToolkit.StateMachines
{
    [Serializable]
    [AllowedWireTypes(new[] { typeof(SignalWire) })]
    internal class RerouteSignalPort : RerouteTransitionalPort, IOutputSink, IOutputPort, IConnectablePort2, IInputPort
    {
        private SignalState _FutureInput;

        // SignalWire calls this when a wire leaving this port changes activity. It sets the same
        // value on every incoming wire, which can carry on through further reroutes upstream.
        internal void PropagateActive(bool active)
        {
            for (int i = 0; i < AsInputPort().ConnectedWiresCount; i++)
            {
                if (AsInputPort().GetConnectedWireAt(i) is not SignalWire wire)
                {
                    continue;
                }

                wire.IsActive = active;
            }
        }

        private SignalState DetermineFutureSignal()
        {
            return SignalStates.GetSignalState(this);
        }

        // Recomputes the combined input and passes it on, stopping at the first outgoing wire that
        // returns true.
        public bool EvaluateInput()
        {
            _FutureInput = DetermineFutureSignal();

            for (int i = 0; i < AsOutputPort().ConnectedWiresCount; i++)
            {
                var wire = AsOutputPort().GetConnectedWireAt(i);
                if (wire is not SignalWire signalWire)
                {
                    continue;
                }

                if (signalWire.Propagate(_FutureInput))
                {
                    return true;
                }
            }

            return false;
        }

        // Asks each incoming wire to commit its source port, so a commit is carried upstream.
        void IOutputSink.Commit()
        {
            int wireCount = AsInputPort().ConnectedWiresCount;
            for (int i = 0; i < wireCount; i++)
            {
                var wire = AsInputPort().GetConnectedWireAt(i);
                if (wire is not SignalWire signalWire)
                {
                    continue;
                }

                signalWire.NotifyOutputRefresh();
            }
        }
    }
}
