/*
 * Empty abstract base that the behavior tree composite components derive from.
 */
using Internal;

namespace LogicToolkit.BehaviorTrees
{
    [GroupName("Behavior Trees")]
    internal abstract class CompositeComponent : TaskComponent
    {
    }
}
