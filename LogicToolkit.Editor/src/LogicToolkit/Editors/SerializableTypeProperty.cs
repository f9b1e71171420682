/*
 * Editor-side view of a serialized SerializableType that reads and writes its three string
 * children (assembly, namespace, type name) through Unity's SerializedProperty API. Value resolves
 * those strings into a live Type, and its setter splits a Type back into them. RawValue moves the
 * strings as a SerializableType without any resolution. The child names are looked up once in the
 * static constructor, and each instance finds its three children when constructed, so every
 * accessor expects the bound property to have those children.
 */
using System;
using Metadata;
using UnityEditor;

namespace LogicToolkit.Editors
{
    public struct SerializableTypeProperty : IValueProperty<SerializableType>
    {
        public readonly SerializedProperty Property;

        /// <summary>
        /// Child property names, filled once by the static constructor from SerializableType rather
        /// than written out here.
        /// </summary>
        private static readonly string PropName_AssemblyName, PropName_Namespace, PropName_TypeName;
        private readonly SerializedProperty assemblyNameProp, namespaceProp, typeNameProp;

        /// <summary>
        /// The explicit interface members go through RawValue, so generic IValueProperty code
        /// copies the stored strings and never triggers type resolution.
        /// </summary>
        SerializedProperty IValueProperty<SerializableType>.GetProperty() => Property;
        SerializableType IValueProperty<SerializableType>.GetValue() => RawValue;
        void IValueProperty<SerializableType>.SetValue(SerializableType value) => RawValue = value;

        public Type Value
        {
            readonly get
            {
                string assemblyName = assemblyNameProp.stringValue;
                string @namespace = namespaceProp.stringValue;
                string className = typeNameProp.stringValue;
                // The resolver's extra out result is discarded; whatever it returns for names it
                // cannot resolve goes straight to the caller.
                return Core.TypeNameResolver.GetType(assemblyName, @namespace, className, out _);
            }
            set
            {
                // A Type is broken into the same three parts that the getter reads back, so a set
                // followed by a get goes through a round trip in the resolver.
                Core.TypeNameResolver.SplitTypeName(
                    value,
                    out string assemblyName,
                    out string @namespace,
                    out string className
                    );
                assemblyNameProp.stringValue = assemblyName;
                namespaceProp.stringValue    = @namespace;
                typeNameProp.stringValue     = className;
            }
        }

        public SerializableType RawValue
        {
            // The getter is readonly, so reading it on a readonly copy of this struct needs no
            // defensive copy; it only reads the three string children.
            readonly get
                {
                    string assemblyName = assemblyNameProp.stringValue;
                    string @namespace = namespaceProp.stringValue;
                    string className = typeNameProp.stringValue;
                    return new SerializableType(assemblyName, @namespace, className);
                }
            set
                {
                // Writes go to the serialized children only; nothing reaches the target object
                // until the caller applies the owning SerializedObject.
                assemblyNameProp.stringValue = value.AssemblyNameValue();
                namespaceProp.stringValue    = value.NamespaceValue();
                typeNameProp.stringValue     = value.TypeNameValue();
                }
        }

        public readonly string AssemblyName => assemblyNameProp.stringValue;
        public readonly string Namespace => namespaceProp.stringValue;
        public readonly string TypeName => typeNameProp.stringValue;
        
        static SerializableTypeProperty()
        {
            PropName_AssemblyName = SerializableType.GetAssemblyNameFieldName();
            PropName_Namespace    = SerializableType.GetNamespaceFieldName();
            PropName_TypeName     = SerializableType.GetTypeNameFieldName();
        }

        /// <summary>
        /// The struct keeps the child property references, not their strings, so later reads see
        /// the current serialized data.
        /// </summary>
        public SerializableTypeProperty(SerializedProperty property)
        {
            Property = property;
            assemblyNameProp = property.FindPropertyRelative(PropName_AssemblyName);
            namespaceProp    = property.FindPropertyRelative(PropName_Namespace);
            typeNameProp     = property.FindPropertyRelative(PropName_TypeName);
        }
    }
}
