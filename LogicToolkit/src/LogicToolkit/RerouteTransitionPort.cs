using System;
using Core;
using Internal;
using UnityEngine;

namespace LogicToolkit
{
    /// <summary>
    /// A port that changes the display position of a wire without affecting the node.<br/>
    /// It is used to reduce the complexity of displayed wire junctions.
    /// </summary>
    [Serializable]
    [AllowedWireTypes(typeof(TransitionWire))]
    internal class RerouteTransitionPort : RerouteTransitionalPort, IConnectablePort, IOutputPort
    {
    }
}
