/*
 * Declares an empty internal attribute that can only be placed on fields.
 */
using System;
using LogicToolkit;

namespace Internal
{
    [AttributeUsage(AttributeTargets.Field)]
    [IgnoreGenerator]
    internal class InterfaceMarkerAttribute : Attribute
    {
    }
}
