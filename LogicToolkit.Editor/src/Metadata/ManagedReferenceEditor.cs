/*
 * Editor plumbing for managed references. ObjectReference is a value key that compares an object
 * ID string and a reference ID. ManagedReferenceEditor is a pooled base that binds to a property
 * holding an ID child and a managed-reference child. When it is bound, Initialize finds both
 * children. Assigning Reference writes the managed value, and Refresh then copies Unity's
 * managedReferenceId into the ID child before calling OnReferenceChanged. The static helpers reach
 * the same two children without taking an editor from the pool.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using UnityEditor;
using UnityEngine.Pool;
using UnityEngine.UIElements;

namespace Metadata
{
    [Serializable]
    struct ObjectReference : IEquatable<ObjectReference>
    {
        /// <summary>
        /// Default value with a null ObjectId and RefId 0; Equals treats any reference with those
        /// values as equal to it.
        /// </summary>
        public static readonly ObjectReference Empty = new ObjectReference();
        
        public string ObjectId;
        public long   RefId;

        public ObjectReference(
            string objectId,
            long   refId)
        {
            ObjectId     = objectId;
            RefId        = refId;
        }

        public bool Equals(ObjectReference other)
        {
            // String == compares content, so two references with the same ID text and RefId match
            // even when the strings are different instances.
            return other.ObjectId == ObjectId && other.RefId == RefId;
        }

        public override bool Equals(object obj)
        {
            return obj is ObjectReference other && Equals(other);
        }

        public override int GetHashCode()
        {
            // A null ObjectId hashes as 0, which agrees with Equals treating two null IDs as
            // equal.
            return HashCode.Combine(ObjectId?.GetHashCode() ?? 0, RefId.GetHashCode());
        }
    }

    internal abstract class ManagedReferenceEditor<T> : PooledPropertyEditor<T> where T : PooledPropertyEditor<T>, new()
    {
        public SerializedProperty IdProperty { get; private set; }

        public SerializedProperty ReferenceProperty { get; private set; }

        public long Id
        {
            get => IdProperty.longValue;
            set => IdProperty.longValue = value;
        }

        public object Reference
        {
            get => ReferenceProperty.managedReferenceValue;
            set
            {
                ReferenceProperty.managedReferenceValue = value;
                // Refresh runs after every assignment, so the stored ID follows the new value and
                // subclasses are told of the change.
                Refresh();
            }
        }

        public Type ReferenceType
        {
            // Null when no managed value is set.
            get => Reference?.GetType();
        }
        
        public void Refresh()
        {
            Id = ReferenceProperty.managedReferenceId;
            OnReferenceChanged();
        }
        protected virtual void OnReferenceChanged()
        {
        }

        /// <summary>
        /// Runs from Bind each time a pooled editor is reused, so the cached child properties
        /// always belong to the current property.
        /// </summary>
        protected override void Initialize()
        {
            IdProperty = FindIdProperty(Property);
            ReferenceProperty = FindReferenceProperty(Property);
        }

        public static SerializedProperty FindIdProperty(SerializedProperty property)
        {
            return property.FindPropertyRelative(Core.ManagedReference<object>.Title());
        }

        public static long GetId(SerializedProperty property)
        {
            return FindIdProperty(property).longValue;
        }

        public static SerializedProperty FindReferenceProperty(SerializedProperty property)
        {
            return property.FindPropertyRelative(Core.ManagedReference<object>.Hint());
        }

        public static object GetReference(SerializedProperty property)
        {
            return FindReferenceProperty(property).managedReferenceValue;
        }
    }
}
