/*
 * Empty abstract activatable base for service components; it adds no members.
 */
namespace LogicToolkit
{
    public abstract class ServiceComponent : ActivatableComponent
    {
    }
}
