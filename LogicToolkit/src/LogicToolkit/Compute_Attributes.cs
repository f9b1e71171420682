/*
 * Declares two marker attributes for classes that carry no data: DontUseComputeAttribute and
 * CanUseComputeAttribute.
 */
using System;

namespace LogicToolkit
{
    [AttributeUsage(AttributeTargets.Class)]
    [IgnoreGenerator]
    public class DontUseComputeAttribute : Attribute
    {
        public DontUseComputeAttribute()
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    [IgnoreGenerator]
    public class CanUseComputeAttribute : Attribute
    {
        public CanUseComputeAttribute()
        {
        }
    }
}
