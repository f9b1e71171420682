/*
 * A reroute node whose port is a RerouteTransitionPort.
 */
using System;
using Internal;
using UnityEngine;

namespace LogicToolkit
{
    [System.Serializable][AssetGuid("")]
    internal sealed class RerouteTransitionNode : RerouteNode<RerouteTransitionPort>
    {
    }
}
