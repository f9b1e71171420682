/*
 * Input and output data ports that carry values over DataWires using a pull model. An input port
 * reads through its connected wire to the source output port. An OutputDataPort recomputes its
 * owning ComputeNodeBase before returning its cached value, and notifies connected wires only when
 * a set actually changes that value. Inputs respond to those notifications by marking their own
 * compute node dirty.
 */
using System;
using System.Collections.Generic;
using Core;
using EncodedStrings;
using Internal;
using UnityEngine;

namespace LogicToolkit
{
    public abstract class DataPortWithType : DataPort
    {
        internal static string Title => StringTable.GetString79();

        [SerializeField]
        private SerializableType _Type = default;

        /// <summary>
        /// The runtime type comes from the serialized SerializableType, and InputDataPortWithType
        /// reports it as its value type.
        /// </summary>
        public Type Type => _Type.Type;
    }

    #region Input

    [Serializable]
    public class InputDataPort<T> : DataPort<T>, IInputDataPort, IValueGetter, IValueGetter<T>
    {
        /// <summary>
        /// Called when an upstream change is notified. It dirties the owning compute node so that
        /// its next read recomputes.
        /// </summary>
        void IInputDataPortBase.ValueChanged()
        {
            if (Node is ComputeNodeBase node)
                node.MarkDirty();
        }

        private IOutputPort FindPreviousPort() => WireExtensions.GetConnectedWire<DataWire>(this)?.GetSourceOutputPort();

        /// <summary>
        /// Returns false with default when the port is unconnected or the source is not an
        /// IValueGetter. Otherwise, reading the source may recompute the upstream node.
        /// </summary>
        public bool TryGetValue(out T value)
        {
            if (FindPreviousPort() is not IValueGetter getter)
            {
                value = default;
                return false;
            }

            return getter.TryGetValue(out value);
        }

        /// <summary>
        /// An unconnected port yields default(T), so callers cannot tell missing input from a real
        /// default; use TryGetValue to tell them apart.
        /// </summary>
        public T GetValue()
        {
            if (TryGetValue(out var value))
            {
                return value;
            }
            else
            {
                return default;
            }
        }

        object IValueGetter.GetValueObject() => GetValue();

        string IValueGetter.GetValueString()
        {
            if (FindPreviousPort() is not IValueGetter getter)
            {
                // An unconnected port shows a fixed placeholder string taken from the table.
                return StringTable.GetString123();
            }

            return getter.GetValueString();
        }

        Type IValueBase.GetValueType() => typeof(T);
    }

    [Serializable]
    public class InputDataPortWithType : DataPortWithType, IInputDataPort, IValueGetter, IValueTryGetter
    {
        void IInputDataPortBase.ValueChanged()
        {
            if (Node is ComputeNodeBase node)
                node.MarkDirty();
        }

        private IOutputPort FindPreviousPort() => WireExtensions.GetConnectedWire<DataWire>(this)?.GetSourceOutputPort();

        #region Value

        /// <summary>
        /// The caller chooses T regardless of the serialized Type, and the source getter decides
        /// whether it can supply that T.
        /// </summary>
        public bool TryGetValue<T>(out T value)
        {
            if (FindPreviousPort() is not IValueGetter getter)
            {
                value = default;
                return false;
            }

            return getter.TryGetValue(out value);
        }

        object IValueGetter.GetValueObject()
        {
            if (FindPreviousPort() is not IValueGetter getter)
            {
                return null;
            }

            return getter.GetValueObject();
        }

        string IValueGetter.GetValueString()
        {
            if (FindPreviousPort() is not IValueGetter getter)
            {
                // Unlike InputDataPort<T>, an unconnected typed port returns null here instead of
                // the placeholder.
                return null;
            }

            return getter.GetValueString();

        }

        Type IValueBase.GetValueType() => Type;
        #endregion
    }


    #endregion

    #region Output

    [Serializable]
    public class OutputDataPort<T> : DataPort<T>, IOutputDataPort, IValueSetter, INamed, IValueSetter<T>, IValueGetter<T>, IValueGetter
    {
        static readonly IEqualityComparer<T> EC = EqualityComparer<T>.Default;

        private T _value;

        /// <summary>
        /// False until the first set, so the first SetValue counts as a change even when the value
        /// equals default.
        /// </summary>
        public bool HasValue { get; private set; }

        private void Notify()
        {
            for (int i = 0, count = ConnectedWiresCount; i < count; i++)
            {
                if (GetConnectedWireAt(i) is DataWire wire)
                {
                    wire.NotifyValueChanged();
                }
            }
        }

        /// <summary>
        /// Example with an int port: on a fresh port, SetValue(0) stores 0, notifies the wires and
        /// returns true. A second SetValue(0) returns false and notifies no one.
        /// </summary>
        public bool SetValue(in T value)
        {
            if (SetValueWithoutNotify(value))
            {
                Notify();
                return true;
            }

            return false;
        }

        public bool SetDefault()
        {
            T value = default;
            return SetValue(value);
        }

        public bool SetValueWithoutNotify(T value)
        {
            if (!HasValue || !EC.Equals(_value, value))
            {
                HasValue = true;
                _value = value;
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Pull step: the owning compute node recomputes if it is dirty, and only then is the
        /// cached value returned.
        /// </summary>
        T IValueGetter<T>.GetValue()
        {
            if (Node is ComputeNodeBase node)
                node.Recompute();

            return _value;
        }

        object IValueGetter.GetValueObject() => ((IValueGetter<T>)this).GetValue();
        string IValueGetter.GetValueString()
        {
            var value = ((IValueGetter<T>)this).GetValue();
            return NullHelper<T>.ToStringOrNull(value, StringTable.GetString123());
        }

        Type IValueBase.GetValueType() => typeof(T);

        /// <summary>
        /// Reads the cache directly, without triggering a recompute.
        /// </summary>
        string INamed.GetName() => NullHelper<T>.ToStringOrNull(_value, StringTable.GetString123());

        bool IValueSetter.IsAssignableFrom(Type type)
        {
            return typeof(T).IsAssignableFrom(type);
        }

        bool IValueSetter.SetValueObject(object value)
        {
            try
            {
                // Example: on an int port, a string or null argument makes the cast throw, so the
                // result is false. On a reference-typed port, a failed cast writes default, which
                // is null.
                var typeValue = (T)value;
                return SetValue(typeValue);
            }
            catch
            {
                if (!typeof(T).IsValueType)
                {
                    T typeValue = default;
                    return SetValue(typeValue);
                }

                return false;
            }
        }

        /// <summary>
        /// Does nothing and returns false when the getter cannot supply a T.
        /// </summary>
        bool IValueSetter.SetValue(IValueGetter getter)
        {
            if (getter.TryGetValue(out T value))
            {
                return SetValue(value);
            }

            return false;
        }
    }

    #endregion
}
