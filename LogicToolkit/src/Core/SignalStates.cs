/*
 * Combines the states of every signal wire on a port into one state: the first wire that is On
 * returns On at once, otherwise Off if any wire was Off, otherwise Unset.
 */
using LogicToolkit;
using LogicToolkit.StateMachines;

namespace Core
{
    internal static class SignalStates
    {
        public static SignalState GetSignalState(IConnectablePort2 port)
        {
            SignalState state = SignalState.Unset;
            var wireCount = port.ConnectedWiresCount;
            for (var i = 0; i < wireCount; ++i)
            {
                // Wires of other types do not count.
                if (port.GetConnectedWireAt(i) is not SignalWire signalWire)
                {
                    continue;
                }
                switch (signalWire.GetState)
                {
                    case SignalState.On:
                        return SignalState.On;
                    case SignalState.Off:
                        state = SignalState.Off;
                        break;
                }
            }
            return state;
        }
    }
}
