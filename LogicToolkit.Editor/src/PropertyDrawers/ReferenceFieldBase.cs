/*
 * Gives pooled property editors typed access to two children of a serialized argument: the id
 * child, wrapped as a SerializedUniqueId, and the name child, read and written as a string.
 * Initialize resolves both from Property using the ArgumentBase labels. Until it has run, the
 * getters return null and the value accessors dereference null.
 */
using LogicToolkit;
using Metadata;
using UnityEditor;
using UnityEngine.UIElements;

namespace PropertyDrawers
{
    internal abstract class ReferenceFieldBase<T> : PooledPropertyEditor<T> where T : ReferenceFieldBase<T>, new()
    {
        SerializedUniqueId _mappingPropertyArray;
        SerializedProperty _enumOrIdProperty;

        public SerializedUniqueId GetNodeReference()
        {
            return _mappingPropertyArray;
        }

        public SerializedProperty GetSerializedProperty()
        {
            return _enumOrIdProperty;
        }

        private void SetSerializedProperty(SerializedProperty serializedProperty)
        {
            _enumOrIdProperty = serializedProperty;
        }

        /// <summary>
        /// Reads through GetValue and writes through SetValue on the same SerializedUniqueId.
        /// </summary>
        public UniqueId GetUniqueId()
        {
            return _mappingPropertyArray.GetValue();
        }

        public void SetUniqueId(UniqueId enumOrId)
        {
            _mappingPropertyArray.SetValue(enumOrId);
        }

        public string GetStringValue()
        {
            return GetSerializedProperty().stringValue;
        }

        /// <summary>
        /// Writes only to the SerializedProperty; nothing here applies the change to the serialized
        /// object.
        /// </summary>
        public void SetStringValue(string mapValue)
        {
            GetSerializedProperty().stringValue = mapValue;
        }

        protected override void Initialize()
        {
            // Both children are looked up relative to Property, so it must be an argument that
            // holds IdLabel and NameLabel children.
            _mappingPropertyArray = CreateNodeReference(Property);
            SetSerializedProperty(FindSerializedProperty(Property));
        }

        public static SerializedUniqueId CreateNodeReference(SerializedProperty arrayProperty)
        {
            return new(arrayProperty.FindPropertyRelative(Internal.ArgumentBase.IdLabel));
        }

        public static SerializedProperty FindSerializedProperty(SerializedProperty arrayProperty)
        {
            return arrayProperty.FindPropertyRelative(Internal.ArgumentBase.NameLabel);
        }
    }
}
