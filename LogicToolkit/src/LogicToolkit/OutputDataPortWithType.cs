/*
 * Output data port whose value lives in a ValueContainer built for the port's current Type.
 * Setters write to the container, set HasValue and notify connected data wires only when the write
 * changed the value or was the first write; the WithoutNotify variants do the same without
 * notifying. Getters first ask an owning ComputeNodeBase to recompute, then read the container,
 * and give empty results before any value was set.
 */
using System;
using System.Diagnostics;
using Internal;
using Object = UnityEngine.Object;

namespace LogicToolkit
{
    [Serializable]
    public class OutputDataPortWithType : DataPortWithType, IOutputDataPort, INamed, IValueTrySetter, IValueGetter, IValueTryGetter
    {
        /// <summary>
        /// Set by the first successful write; nothing here clears it.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _HasValue;
        private IValueContainer _Container;
        private Type _ContainerType;

        public bool HasValue
        {
            get => _HasValue;
            private set => _HasValue = value;
        }

        /// <summary>
        /// Only DataWire connections are notified; other wire types are skipped.
        /// </summary>
        private void NotifyValueChanged()
        {
            for (int i = 0, count = ConnectedWiresCount; i < count; i++)
            {
                if (GetConnectedWireAt(i) is DataWire dataWire)
                    dataWire.NotifyValueChanged();
            }
        }

        public bool SetValue(IValueGetter getter)
        {
            if (SetValueWithoutNotify(getter))
            {
                NotifyValueChanged();
                return true;
            }

            return false;
        }

        public bool SetDefault()
        {
            if (SetDefaultWithoutNotify())
            {
                NotifyValueChanged();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Builds ValueContainer&lt;T&gt; for Type by reflection and rebuilds it when Type changes,
        /// dropping the previous value; a null Type gets an object container.
        /// </summary>
        private IValueContainer GetOrCreateContainer()
        {
            Type valueType = Type;
            if (_Container == null || _ContainerType != valueType)
            {
                _ContainerType = valueType;
                if (valueType != null)
                {
                    Type containerType = typeof(ValueContainer<>).MakeGenericType(valueType);
                    _Container = Activator.CreateInstance(containerType) as IValueContainer;
                }
                else
                {
                    _Container = new ValueContainer<object>();
                }
            }

            return _Container;
        }

        public bool TrySetValue<T>(in T value)
        {
            if (TrySetValueWithoutNotify(in value))
            {
                NotifyValueChanged();
                return true;
            }

            return false;
        }

        public bool TrySetValueWithoutNotify<T>(in T value)
        {
            var container = GetOrCreateContainer();
            // The !HasValue check makes the first write count as a change even when the value
            // equals the container's default. Example: a first write of 0 to an int port returns
            // true; writing 0 again returns false if the container reports no change.
            if (container.TrySetValue(in value) || !HasValue)
            {
                _HasValue = true;
                return true;
            }

            return false;
        }

        public bool SetValueWithoutNotify(IValueGetter getter)
        {
            var container = GetOrCreateContainer();
            if (container.SetValue(getter) || !HasValue)
            {
                _HasValue = true;
                return true;
            }

            return false;
        }

        public bool SetDefaultWithoutNotify()
        {
            var container = GetOrCreateContainer();
            if (container.SetDefault() || !HasValue)
            {
                _HasValue = true;
                return true;
            }

            return false;
        }

        bool IValueTryGetter.TryGetValue<T>(out T value)
        {
            // Recompute runs before the read so a compute node's output reflects its current
            // inputs.
            var cNode = Node as ComputeNodeBase;
            cNode?.Recompute();

            // Reads _Container directly, so before any write there is no container and this
            // returns false with the default value.
            if (_Container != null && _Container.TryGetValue(out value))
            {
                return true;
            }
            else
            {
                value = default;
                return false;
            }
        }

        object IValueGetter.GetValueObject()
        {
            var cNode = Node as ComputeNodeBase;
            cNode?.Recompute();

            return _Container?.GetValueObject();
        }

        string IValueGetter.GetValueString()
        {
            var cNode = Node as ComputeNodeBase;
            cNode?.Recompute();

            return _Container?.GetValueString();
        }

        Type IValueBase.GetValueType()
        {
            return Type;
        }

        /// <summary>
        /// Uses the value's text as the name, null before any write.
        /// </summary>
        string INamed.GetName()
        {
            return _Container?.GetValueString();
        }

        /// <summary>
        /// Creates the container if needed so the check uses the port's current Type.
        /// </summary>
        bool IValueSetter.IsAssignableFrom(Type type)
        {
            var container = GetOrCreateContainer();
            return container.IsAssignableFrom(type);
        }

        bool IValueSetter.SetValueObject(object value)
        {
            var container = GetOrCreateContainer();
            if (container.SetValueObject(value) || !HasValue)
            {
                _HasValue = true;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Routes the interface call to the notifying TrySetValue.
        /// </summary>
        bool IValueTrySetter.TrySetValue<T>(in T value)
        {
            return TrySetValue(in value);
        }
    }
}
