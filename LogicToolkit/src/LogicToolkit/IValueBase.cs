using System;

namespace LogicToolkit
{
    /// <summary>
    /// A slot that holds a value: a port, an input field, a container or a variable.
    /// </summary>
    [IgnoreGenerator]
    public interface IValueBase
    {
        /// <summary>
        /// The type of the value held by the slot.
        /// </summary>
        Type GetValueType();
    }
}
