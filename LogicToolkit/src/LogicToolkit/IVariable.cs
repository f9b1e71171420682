using System;

namespace LogicToolkit
{
    /// <summary>
    /// A variable that a VariableReference resolves to: a blackboard variable or a function
    /// argument.
    /// </summary>
    [IgnoreGenerator]
    public interface IVariable : IValueContainer
    {
        /// <summary>
        /// Raised when the value of the variable changes.
        /// </summary>
        event Action ValueChanged;
    }
}
