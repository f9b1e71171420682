// Stand-in for Unity's UnityEngine.Serialization.ManagedReferenceUtility: the ids that a host object
// gives to the managed references of its [SerializeReference] fields (kept by the stand-in's serializer).
using UnityEngine.StandIn;

namespace UnityEngine.Serialization
{
    public sealed class ManagedReferenceUtility
    {
        public const long RefIdUnknown = Serializer.RefIdUnknown;
        public const long RefIdNull = Serializer.RefIdNull;

        /// <summary>The object with this id among the host's managed references, or null.</summary>
        public static object GetManagedReference(Object obj, long id) => obj == null ? null : Serializer.GetManagedReference(obj, id);

        /// <summary>The id of the value among the host's managed references: RefIdNull for null, RefIdUnknown if the host does not hold it.</summary>
        public static long GetManagedReferenceIdForObject(Object obj, object value)
        {
            if (value == null) return RefIdNull;
            if (obj == null) return RefIdUnknown;
            return Serializer.GetManagedReferenceId(obj, value);
        }
    }
}
