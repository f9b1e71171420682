/*
 * Serializable base for reflected members. On top of the inherited cache reference, it adds a
 * name, a declaring type and custom attribute records. Attribute lookup walks the records in order
 * and returns the first one whose reflected attribute type has the same full name as the requested
 * System.Type's FullName.
 */
using Metadata;
using UnityEngine;

namespace Reflection
{
    abstract class MemberInfoBase : MetadataHolder
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        string _Name;

        [SerializeReference]
        internal ReflectedType _DeclaringType;

        [SerializeReference]
        internal CustomAttributeRecord[] _CustomAttributes;

        public abstract bool IsStatic();

        public string GetName() => _Name;

        internal void SetName(string value) => _Name = value;

        public ReflectedType GetDeclaringType() => _DeclaringType;

        public System.Collections.Generic.IReadOnlyList<CustomAttributeRecord> GetCustomAttributes() => _CustomAttributes;

        public virtual CustomAttributeRecord GetCustomAttribute(System.Type type, bool inherit)
        {
            string name = type.FullName;

            foreach (CustomAttributeRecord attribute in GetCustomAttributes())
            {
                if (attribute.GetAttributeType().FullName() == name)
                    return attribute;
            }

            return null;
        }

        /// <summary>
        /// True exactly when GetCustomAttribute finds a record, so a subclass that overrides that
        /// method changes this result too.
        /// </summary>
        public virtual bool HasCustomAttribute(System.Type type, bool inherit)
        {
            return GetCustomAttribute(type, inherit) is not null;
        }
    }
}
