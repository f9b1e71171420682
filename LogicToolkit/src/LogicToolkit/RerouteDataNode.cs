/*
 * A reroute node for data wires. ComputeNodeBase.CheckDirty looks through it to the real upstream
 * node.
 */
using System;
using Internal;

namespace LogicToolkit
{
    [Serializable]
    [AssetGuid("")]
    internal sealed class RerouteDataNode : RerouteNode<RerouteDataPort>
    {
        public RerouteDataNode()
        {
        }
    }
}
