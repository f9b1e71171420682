/*
 * Wraps the serialized form of a variable reference, finding its sub-properties once by the key
 * names that VariableReference supplies. The properties read and write those sub-properties
 * directly, and Set assigns five of them in one call. Nothing here applies the changes, so the
 * caller must call ApplyModifiedProperties on the owning serialized object.
 */
using System;
using LogicToolkit;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;
using Object = UnityEngine.Object;

namespace Metadata
{
    internal struct VariableReferenceProperty
    {
        /// <summary>
        /// Root property of the reference, kept so callers can reach its serialized object.
        /// </summary>
        public readonly SerializedProperty property;

        private readonly SerializedProperty sourceProperty;
        private readonly SerializedProperty blackboardSourceProperty;

        /// <summary>
        /// Not readonly, unlike the other fields; reads and writes go through the
        /// SerializedUniqueId wrapper.
        /// </summary>
        private SerializedUniqueId uniqueIdProperty;
        private readonly SerializedProperty storedValueProperty;

        private readonly SerializedProperty assetProperty;
        public readonly SerializedProperty targetProperty;

        public long Id
        {
            get => storedValueProperty.longValue;
            set => storedValueProperty.longValue = value;
        }
        public UniqueId UniqueId
        {
            get => uniqueIdProperty.GetValue();
            set => uniqueIdProperty.SetValue(value);
        }
        public VariableSource VariableSource
        {
            // The enum is stored by declaration index, so the cast holds only while each value
            // equals its position in the enum.
            get => (VariableSource)sourceProperty.enumValueIndex;
            set => sourceProperty.enumValueIndex = (int)value;
        }
        public BlackboardSource BlackboardSource
        {
            get => (BlackboardSource)blackboardSourceProperty.enumValueIndex;
            set => blackboardSourceProperty.enumValueIndex = (int)value;
        }
        public Object ReferencedObject
        {
            get => assetProperty.objectReferenceValue;
            set => assetProperty.objectReferenceValue = value;
        }

        /// <summary>
        /// Each key must name an existing sub-property; if one is not found, that field stays null
        /// and its accessor fails when used.
        /// </summary>
        public VariableReferenceProperty(SerializedProperty serializedProperty)
        {
            property = serializedProperty;

            sourceProperty = serializedProperty.FindPropertyRelative(VariableReference.GetVariableSourceKey());
            blackboardSourceProperty = serializedProperty.FindPropertyRelative(VariableReference.GetSourceKey());

            uniqueIdProperty = new SerializedUniqueId(serializedProperty.FindPropertyRelative(VariableReference.GetUniqueIdKey()));

            storedValueProperty = serializedProperty.FindPropertyRelative(VariableReference.GetVariableIdKey());

            assetProperty = serializedProperty.FindPropertyRelative(VariableReference.GetOwnerKey());
            targetProperty = serializedProperty.FindPropertyRelative(VariableReference.GetTargetKey());
        }
        
        /// <summary>
        /// Writes source, link kind, unique id, stored id and owner object in turn; targetProperty
        /// is not changed by this call.
        /// </summary>
        public void Set(VariableSource source, BlackboardSource blackboardSource, UniqueId value, long storedValue, Object @object)
        {
            VariableSource = source;
            BlackboardSource = blackboardSource;
            UniqueId = value;
            Id = storedValue;
            ReferencedObject = @object;
        }
    }
}
