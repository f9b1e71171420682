/*
 * Abstract base grouping flow-control nodes under the flow-node style class.
 */
using UnityEngine;
using Internal;

namespace LogicToolkit
{
    [UssClass("flow-node")]
    [FlowTag]
    abstract class FlowNode : ExecuteNode
    {
    }
}
