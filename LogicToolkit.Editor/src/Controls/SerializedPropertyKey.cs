/*
 * A value key for a serialized property. Two keys are equal when they have the same target
 * instance ID and the same property path, whichever SerializedProperty or SerializedObject
 * produced them. This lets dictionaries merge separate wrappers for one field.
 */
using System;
using UnityEditor;

namespace Controls
{
    internal struct SerializedPropertyKey : IEquatable<SerializedPropertyKey>
    {
        private readonly int m_InstanceId;
        private readonly string m_PropertyPath;

        public SerializedPropertyKey(SerializedProperty property)
        {
            m_InstanceId = property.serializedObject.targetObject.GetInstanceID();
            m_PropertyPath = property.propertyPath;
        }

        public bool Equals(SerializedPropertyKey other)
        {
            return other.m_InstanceId == m_InstanceId && other.m_PropertyPath == m_PropertyPath;
        }

        public override bool Equals(object obj)
        {
            return obj is SerializedPropertyKey key && Equals(key);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(m_InstanceId, m_PropertyPath);
        }
    }
}
