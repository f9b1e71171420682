using System;

namespace LogicToolkit
{
    /// <summary>
    /// Specifies the order in which a field will be rendered inside the inspector.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    [IgnoreGenerator]
    public class FieldOrderAttribute : Attribute
    {
        public readonly int Order;
        public FieldOrderAttribute(int order)
        {
            Order = order;
        }
    }

}
