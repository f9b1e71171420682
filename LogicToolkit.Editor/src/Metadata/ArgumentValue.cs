/*
 * Stores one serialized argument as its reflected type plus a value held in a SerializeReference
 * field. Metadata objects and null are kept as they are, while any other value is wrapped in a
 * generic value container, and GetValue unwraps such a container back to the plain value.
 */
using System;
using Reflection;
using UnityEngine;

namespace Metadata
{
    [Serializable]
    struct ArgumentValue
    {
        [SerializeReference]
        ReflectedType _ArgumentType;

        [SerializeReference]
        object _Value;

        public ReflectedType GetArgumentType() => _ArgumentType;

        public object GetValue()
        {
            if (_Value is LogicToolkit.IValueContainer container)
                return container.GetValueObject();

            return _Value;
        }

        internal ArgumentValue(ReflectedType argumentType, object value)
        {
            _ArgumentType = argumentType;
            if (value is MetadataHolder)
            {
                _Value = value;
                return;
            }

            if (value is null)
            {
                _Value = null;
                return;
            }

            System.Type type = value.GetType();
            // The container is closed over the value's runtime type, so an int argument gets a
            // container of int and keeps its exact type.
            var containerType = typeof(LogicToolkit.ValueContainer<>).MakeGenericType(type);
            var container = (LogicToolkit.IValueContainer)Activator.CreateInstance(containerType);
            container.SetValueObject(value);
            _Value = container;
        }
    }
}
