/*
 * Common base for layout nodes such as comments, groups and reroutes.
 */
using Internal;
using UnityEngine;

namespace LogicToolkit
{
    [FlowTag]
    internal abstract class OrganizeNodeBase : Node
    {
    }
}
