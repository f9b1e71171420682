/*
 * Defines the input port for execution flow, which accepts transition and execute wires and can
 * report whether any connected transition wire is currently active.
 */
using Internal;

namespace LogicToolkit
{
    [System.Serializable]
    [AllowedWireTypes(typeof(TransitionWire), typeof(ExecuteWire))]
    [UssClass("execute-port")]
    internal class InputExecutePort : TransitionalPort, IInputPort
    {
        public bool HasActiveWire()
        {
            var index = 0;
            var count = ConnectedWiresCount;
            while(index < count)
            {
                // Execute wires and null slots are skipped, so only TransitionWire instances are
                // checked, and the scan stops at the first active one.
                if(GetConnectedWireAt(index) is not TransitionWire transitionWire)
                {
                    index++;
                    continue;
                }

                if(transitionWire.IsActive)
                {
                    return true;
                }
                index++;
            }
            return false;
        }
    }
}
