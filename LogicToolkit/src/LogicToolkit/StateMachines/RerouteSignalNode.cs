/*
 * A reroute node for signal ports, adding no members of its own.
 */
using Internal;
using LogicToolkit;
using System;

namespace LogicToolkit.StateMachines
{
    [Serializable]
    [AssetGuid("")]
    internal sealed class RerouteSignalNode : RerouteNode<RerouteSignalPort> { }
}
