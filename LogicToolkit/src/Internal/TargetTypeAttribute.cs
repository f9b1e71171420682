/*
 * Attribute for classes or fields that records the single target Type passed to its constructor.
 */
using System;
using LogicToolkit;

namespace Internal
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Field)]
    [IgnoreGenerator]
    internal class TargetTypeAttribute : Attribute
    {
        public Type TargetType;

        public TargetTypeAttribute(Type targetType)
        {
            TargetType = targetType;
        }
    }
}
