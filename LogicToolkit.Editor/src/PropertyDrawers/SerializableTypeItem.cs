/*
 * List item editor over one parameter type entry. Initialize wraps its type child in a
 * SerializableTypeProperty, so Type reads and writes a System.Type directly.
 */
using System;
using LogicToolkit.Editors;

namespace PropertyDrawers
{
    internal class SerializableTypeItem : ReferenceFieldBase<SerializableTypeItem>
    {
        private SerializableTypeProperty serializedType;

        public SerializableTypeProperty SerializedType => serializedType;

        /// <summary>
        /// Type depends on serializedType, which is null until Initialize has run.
        /// </summary>
        public Type Type { get => serializedType.Value; set => serializedType.Value = value; }

        protected override void Initialize()
        {
            base.Initialize();
            serializedType = new SerializableTypeProperty(Property.FindPropertyRelative(Core.ParameterType.GetTypeKey()));
        }
    }
}
