/*
 * Wire carrying a signal state from an output port to an input port, with listeners for its
 * activity and for signal changes. Signals move downstream through Propagate; activity and commits
 * move upstream through reroute ports.
 */
using System;
using Core;
using Internal;

namespace LogicToolkit.StateMachines
{
    [Serializable]
    [PortArity(true, true)]
    internal class SignalWire : TransitionalWire, IActivatable
    {
        private SignalState _Signal;

        internal SignalState GetState => _Signal;

        private bool _IsActive = false;
        /// <summary>
        /// Only a real change acts: when the source is a reroute port, it passes the value to its
        /// own incoming wires, and then listeners are notified.
        /// </summary>
        public bool IsActive
        {
            get => _IsActive;
            set
            {
                if (_IsActive == value) return;
                _IsActive = value;

                if (OutputPort is RerouteSignalPort rerouteSignalPort)
                {
                    rerouteSignalPort.PropagateActive(_IsActive);
                }

                _IsWireActiveChanged?.Invoke(_IsActive);
            }
        }

        private Action<bool> _IsWireActiveChanged;

        public void AddCompletedHandler(Action<bool> handler)
        {
            _IsWireActiveChanged += handler;
        }

        public void RemoveCompletedHandler(Action<bool> handler)
        {
            _IsWireActiveChanged -= handler;
        }

        private Action<SignalState> _OnSignalChanged;

        public void AddCompletedHandler(Action<SignalState> handler)
        {
            _OnSignalChanged += handler;
        }

        public void RemoveCompletedHandler(Action<SignalState> handler)
        {
            _OnSignalChanged -= handler;
        }

        /// <summary>
        /// Stores and announces the state, then forwards it: into a reroute's evaluation, or to a
        /// signal evaluation node's Evaluate unless the state is Unset, which is only stored.
        /// Returns whatever that downstream step reports.
        /// </summary>
        public bool Propagate(SignalState signal)
        {
            _Signal = signal;
            _OnSignalChanged?.Invoke(_Signal);

            if (InputPort is RerouteSignalPort reroutePort)
            {
                return reroutePort.EvaluateInput();
            }

            if (InputPort is InputSignalPort signalInput && signal != SignalState.Unset)
            {
                if (signalInput.Node is SignalEvaluationNodeBase evalNode)
                {
                    return evalNode.Evaluate();
                }
            }

            return false;
        }

        /// <summary>
        /// Commits the source port when it is an output sink.
        /// </summary>
        internal void NotifyOutputRefresh()
        {
            if (OutputPort is IOutputSink evalOutputPort)
            {
                evalOutputPort.Commit();
            }
        }
    }
}
