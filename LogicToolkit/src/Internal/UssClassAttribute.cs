/*
 * Class attribute carrying one USS class name; a class may carry several, and derived classes
 * inherit them.
 */
using System;

namespace Internal
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    [LogicToolkit.IgnoreGenerator]
    class UssClassAttribute : Attribute
    {
        public readonly string UssClassName;

        public UssClassAttribute(string ussClassName)
        {
            UssClassName = ussClassName;
        }
    }
}
