/*
 * Data connection between an output port and an input port. It can trace back through reroute
 * ports to the real source output, and it relays value-change notifications to its own handlers
 * and its input port.
 */
using System;
using System.Diagnostics;
using Internal;

namespace LogicToolkit
{
    [Serializable]
    [PortArity(true, false)]
    internal class DataWire : Wire
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Action _ValueChanged;

        /// <summary>
        /// Walks upstream while the output end is a reroute, each step following the first wire on
        /// the reroute's input side. Example: Out → R1 → R2 → this wire goes R2, R1, Out; a reroute
        /// with no input wire, or whose first wire is not a DataWire, yields null.
        /// </summary>
        public IOutputPort GetSourceOutputPort()
        {
            var outputPort = OutputPort;
            while (outputPort is RerouteDataPort rerouteDataPort)
            {
                outputPort = rerouteDataPort.AsInputPort().ConnectedWiresCount > 0 ?
                            (rerouteDataPort.AsInputPort().GetConnectedWireAt(0) as DataWire)
                           ?.OutputPort : null;
            }

            return outputPort;
        }

        public void AddChangedHandler(Action handler)
        {
            _ValueChanged += handler;
        }

        public void RemoveChangedHandler(Action handler)
        {
            _ValueChanged -= handler;
        }

        /// <summary>
        /// Handlers run first, then the input port; when that is a RerouteDataPort it forwards to
        /// its own output wires, so a change travels through reroutes.
        /// </summary>
        internal void NotifyValueChanged()
        {
            _ValueChanged?.Invoke();
            if (InputPort is IInputDataPortBase port)
                port.ValueChanged();
        }
    }
}
