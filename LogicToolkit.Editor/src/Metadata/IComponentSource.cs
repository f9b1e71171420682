/*
 * Supplies a target instance reference and, through GetGraphObject, a graph object.
 */
namespace Metadata
{
    internal interface IComponentSource
    {
        InstanceReference Target { get; }

        Reflection.NameEditor GetGraphObject();
    }
}
