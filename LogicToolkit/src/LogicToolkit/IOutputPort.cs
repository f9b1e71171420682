using System.Collections.Generic;

namespace LogicToolkit
{
    /// <summary>
    /// The output side of a port: the wires that start at it.
    /// </summary>
    [IgnoreGenerator]
    public interface IOutputPort
    {
        int ConnectedWiresCount { get; }

        long GetConnectedWireIdAt(int index);

        Wire GetConnectedWireAt(int index);

        void DeleteWireIds(List<long> wireIds);
    }
}
