using Reflection;

namespace Metadata
{
    /// <summary>
    /// Collects, for one assembly, the types that carry a moved-from attribute, keyed by their old
    /// assembly, namespace and name.
    /// </summary>
    internal struct MovedFromContext
    {
        public SerializableLookup<Core.TypeIdentity, ReflectedType> MovedFromTypes;
    }
}
