/*
 * Class attribute that records the types passed to its constructor in the read-only DisallowTypes
 * array.
 */
using System;

namespace Internal
{
    [AttributeUsage(AttributeTargets.Class)]
    [LogicToolkit.IgnoreGenerator]
    class DisallowTypesAttribute : Attribute
    {
        public readonly Type[] DisallowTypes;

        public DisallowTypesAttribute(params Type[] disallowTypes)
        {
            DisallowTypes = disallowTypes;
        }
    }
}
