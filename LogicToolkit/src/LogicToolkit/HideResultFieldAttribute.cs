/*
 * Marker attribute with no data, one per class and inherited by subclasses.
 */
using System;

namespace LogicToolkit
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    [IgnoreGenerator]
    public sealed class HideResultFieldAttribute : Attribute
    {
    }

}
