/*
 * Marker attribute with no data, usable only on classes.
 */
using System;

namespace Internal
{
    [AttributeUsage(AttributeTargets.Class)]
    class ClassOnlyAttribute : Attribute
    {
    }
}
