/*
 * InstanceReference pairs an object instance ID with a managed reference ID and compares by value,
 * including through == and !=. InstanceReferenceProperty reads and writes that pair through two
 * child properties of a serialized property. ObjectTypeDrawer builds an object field whose object
 * type comes from the ObjectTypeAttribute on the drawn field.
 */
using System;
using LogicToolkit;
using LogicToolkit.Editors;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;

namespace Metadata
{
    [Serializable]
    struct InstanceReference : IEquatable<InstanceReference>
    {
        /// <summary>
        /// The default pair (0, 0); == compares against it by value.
        /// </summary>
        public static readonly InstanceReference Empty = new InstanceReference();
        
        public int  InstanceId;
        public long RefId;

        public InstanceReference(
            int  instanceId,
            long refId)
        {
            InstanceId   = instanceId;
            RefId        = refId;
        }

        public bool Equals(InstanceReference other)
        {
            return other.InstanceId == InstanceId && other.RefId == RefId;
        }

        public override bool Equals(object obj)
        {
            return obj is InstanceReference other && Equals(other);
        }

        public override int GetHashCode()
        {
            // Combines the same two values that Equals compares, so equal references always hash
            // alike.
            return HashCode.Combine(InstanceId.GetHashCode(), RefId.GetHashCode());
        }

        public static bool operator ==(InstanceReference a, InstanceReference b)
        {
            // The operators forward to Equals, so == compares the two IDs rather than anything
            // else.
            return a.Equals(b);
        }

        public static bool operator !=(InstanceReference a, InstanceReference b)
        {
            return !a.Equals(b);
        }
    }

    /// <summary>
    /// Reads and writes an InstanceReference straight from two child serialized properties,
    /// without boxing the struct.
    /// </summary>
    internal struct InstanceReferenceProperty : IValueProperty<InstanceReference>
    {
        private readonly SerializedProperty property;
        private readonly SerializedProperty instIdProp, refIdProp;

        public SerializedProperty GetProperty() => property;

        public InstanceReference GetValue()
        {
            // Each call reads the current child values, so the result reflects edits made since
            // construction.
            return new InstanceReference(instIdProp.intValue, refIdProp.longValue);
        }

        public void SetValue(InstanceReference value)
        {
            // Changes stay in the SerializedObject until the caller applies it.
            instIdProp.intValue  = value.InstanceId;
            refIdProp.longValue = value.RefId;
        }

        public InstanceReferenceProperty(SerializedProperty property)
        {
            this.property = property;
            // The two child names come from the string table and are looked up once; after that
            // the struct holds only the found properties.
            instIdProp  = property.FindPropertyRelative(Localization.StringTable.GetString317());
            refIdProp = property.FindPropertyRelative(Localization.StringTable.GetString318());
        }
    }

    internal class ObjectTypeDrawer: PropertyDrawer
    {
        public override VisualElement CreatePropertyGUI(SerializedProperty property)
        {
            Controls.ObjectFieldElement element = new Controls.ObjectFieldElement();
            var typeAttribute = attribute as Core.ObjectTypeAttribute;
            element.SetObjectType(typeAttribute.ObjType);
            Controls.ObjectFieldElement field = element;
            // ConfigureField binds the element to the property under the label Unity prefers for
            // this field.
            field.ConfigureField(preferredLabel, property);
            return field;
        }
    }
}
