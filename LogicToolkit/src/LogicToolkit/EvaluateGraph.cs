/*
 * A function graph with inherited start, return and cancel nodes, limited by AllowedTypes to five
 * node kinds.
 */
using System;
using Internal;

namespace LogicToolkit
{
    [Serializable]
    [AllowedTypes(typeof(FunctionNodeBase), typeof(ActionNode), typeof(ComputeNodeBase), typeof(FlowNode), typeof(FlowExitNode))]
    [AssetGuid("")]
    internal sealed class EvaluateGraph : FunctionGraphBase
    {
    }
}
