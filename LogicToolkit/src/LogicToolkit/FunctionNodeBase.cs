/*
 * Shared base for function graph nodes, tagged with a style class.
 */
using Internal;
using UnityEngine;

namespace LogicToolkit
{
    [UssClass("function-node")]
    internal abstract class FunctionNodeBase : ActivatableNode
    {
    }
}
