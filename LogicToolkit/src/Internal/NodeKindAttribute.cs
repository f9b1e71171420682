/*
 * Class attribute, at most one per class, that stores the NodeAttributes value given to its
 * constructor.
 */
using System;

namespace Internal
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    [LogicToolkit.IgnoreGenerator]
    class NodeKindAttribute : Attribute
    {
        public readonly LogicToolkit.NodeAttributes Attributes;

        public NodeKindAttribute(LogicToolkit.NodeAttributes attributes)
        {
            Attributes = attributes;
        }
    }
}
