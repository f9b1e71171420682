/*
 * Declares an abstract base for attributes that go on fields, and ComponentFieldAttribute, which
 * derives from it and is placed on ComputeNode's component field.
 */
using System;
using LogicToolkit;

namespace Internal
{
    [AttributeUsage(AttributeTargets.Field)]
    [IgnoreGenerator]
    internal abstract class FieldAttributeBase : Attribute
    {
        protected FieldAttributeBase()
        {
        }
    }
}

namespace Core
{
    internal class ComponentFieldAttribute : Internal.FieldAttributeBase
    {
    }
}
