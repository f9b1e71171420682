using System;
using Core;
using Internal;

namespace LogicToolkit
{
    /// <summary>
    /// Port that outputs conditional transitions between nodes.
    /// </summary>
    [Serializable]
    [AllowedWireTypes(typeof(TransitionWire))]
    public class OutputTransitionPort : TransitionalPort, IConnectablePort, IOutputPort
    {
    }
}
namespace LogicToolkit
{
    internal abstract class RerouteTransitionalPort : ReroutePort
    {
    }
}
