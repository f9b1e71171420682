/*
 * Marker attribute with no data, for classes only; FlowNode and FlowExitNode carry it.
 */
using System;

namespace Internal
{
    [AttributeUsage(AttributeTargets.Class)]
    [LogicToolkit.IgnoreGenerator]
    class FlowTagAttribute : Attribute
    {
    }
}
