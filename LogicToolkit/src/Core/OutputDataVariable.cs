/*
 * Exposes an output data port as a variable. Every read and type query is forwarded to the wrapped
 * Port through the matching interface. Every write is forwarded too, but ValueChanged is raised
 * only when the port reports that the write succeeded, so subscribers get one notification per
 * accepted change and none for rejected writes.
 */
using System;
using LogicToolkit;

namespace Core
{
    [Serializable]
    internal class OutputDataVariable : PortArgument<OutputDataPortWithType>, IVariable, IValueContainer, IValueGetter, IValueBase, IValueSetter, IValueTryGetter, IValueTrySetter
    {
        /// <summary>
        /// Raised after SetDefault, SetValue, SetValueObject or TrySetValue returns true. With no
        /// subscribers, the null-conditional invoke does nothing.
        /// </summary>
        public event Action ValueChanged;

        public object GetValueObject()
        {
            return ((IValueGetter)Port).GetValueObject();
        }

        public string GetValueString()
        {
            return ((IValueGetter)Port).GetValueString();
        }

        public Type GetValueType()
        {
            return ((IValueBase)Port).GetValueType();
        }

        public bool IsAssignableFrom(Type type)
        {
            return ((IValueSetter)Port).IsAssignableFrom(type);
        }

        public bool SetDefault()
        {
            if (Port.SetDefault())
            {
                ValueChanged?.Invoke();
                return true;
            }
            return false;
        }

        public bool SetValue(IValueGetter valueGetter)
        {
            if (Port.SetValue(valueGetter))
            {
                ValueChanged?.Invoke();
                return true;
            }
            return false;
        }

        public bool SetValueObject(object value)
        {
            if (((IValueSetter)Port).SetValueObject(value))
            {
                ValueChanged?.Invoke();
                return true;
            }
            return false;
        }

        public bool TryGetValue<T>(out T value)
        {
            return ((IValueTryGetter)Port).TryGetValue<T>(out value);
        }

        /// <summary>
        /// The value is passed by readonly reference straight to the port, and a false result
        /// leaves ValueChanged silent.
        /// </summary>
        public bool TrySetValue<T>(in T value)
        {
            if (((IValueTrySetter)Port).TrySetValue<T>(in value))
            {
                ValueChanged?.Invoke();
                return true;
            }
            return false;
        }
    }
}
