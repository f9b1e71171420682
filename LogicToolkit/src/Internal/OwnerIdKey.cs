/*
 * Value key combining a Unity object and a UniqueId, with equality and hashing so it can serve as
 * a dictionary or set key.
 */
using System;
using LogicToolkit;
using Object = UnityEngine.Object;

namespace Internal
{
    [Serializable]
    internal struct OwnerIdKey : IEquatable<OwnerIdKey>
    {
        public Object Owner;
        public UniqueId Id;

        public OwnerIdKey(Object owner, UniqueId id)
        {
            Owner = owner;
            Id = id;
        }

        public bool Equals(OwnerIdKey other)
        {
            // Owner is compared with UnityEngine.Object's overloaded ==, and Id must also match.
            return Owner == other.Owner && Id == other.Id;
        }

        public override bool Equals(object obj)
        {
            return obj is OwnerIdKey other && Equals(other);
        }

        public override int GetHashCode()
        {
            // ReferenceEquals bypasses Unity's null overload, so any non-null reference
            // contributes its instance ID, and a null owner contributes 0.
            return HashCode.Combine(!ReferenceEquals(Owner, null) ? Owner.GetInstanceID() : 0, Id);
        }

        public static bool operator ==(OwnerIdKey left, OwnerIdKey right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(OwnerIdKey left, OwnerIdKey right)
        {
            return !left.Equals(right);
        }
    }
}
