/*
 * Shared activatable base for service nodes.
 */
using UnityEngine;

namespace LogicToolkit
{
    public abstract class ServiceNodeBase : ActivatableNode
    {
    }
}
