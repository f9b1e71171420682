/*
 * Empty abstract base for decorators, built on ActivatableComponent.
 */
namespace LogicToolkit.BehaviorTrees
{
    public abstract class Decorator : ActivatableComponent
    {
    }
}
