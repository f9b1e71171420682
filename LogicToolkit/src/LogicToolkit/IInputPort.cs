using System.Collections.Generic;

namespace LogicToolkit
{
    /// <summary>
    /// The input side of a port: the wires that end at it.
    /// </summary>
    [IgnoreGenerator]
    public interface IInputPort
    {
        int ConnectedWiresCount { get; }

        long GetConnectedWireIdAt(int index);

        Wire GetConnectedWireAt(int index);

        void DeleteWireIds(List<long> wireIds);
    }
}
