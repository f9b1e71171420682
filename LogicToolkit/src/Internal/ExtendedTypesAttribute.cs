/*
 * Field attribute that keeps the params array of extra types passed to it in a readonly field.
 */
using System;
using LogicToolkit;

namespace Internal
{
    [AttributeUsage(AttributeTargets.Field)]
    [IgnoreGenerator]
    internal class ExtendedTypesAttribute : Attribute
    {
        public readonly Type[] ExtendedTypes;

        public ExtendedTypesAttribute(params Type[] extendedTypes)
        {
            ExtendedTypes = extendedTypes;
        }
    }
}
