/*
 * Pair of class-or-field attributes, each keeping the params array of types given to it in a
 * readonly field: one lists allowed types, the other disallowed ones.
 */
using System;

namespace LogicToolkit
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Field)]
    [IgnoreGenerator]
    public class AllowedTypesAttribute : Attribute
    {
        public readonly Type[] Types;

        public AllowedTypesAttribute(params Type[] types)
        {
            Types = types;
        }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Field)]
    [IgnoreGenerator]
    public class DisallowedTypesAttribute : Attribute
    {
        public readonly Type[] Types;

        public DisallowedTypesAttribute(params Type[] types)
        {
            Types = types;
        }
    }
}
