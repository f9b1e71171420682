/*
 * Typed blackboard variables. VariableBase<T> routes untyped writes and IValueGetter writes to one
 * typed SetValueWithoutNotify, and raises the change event only when that call reports a change.
 * Variable<T> holds a single value, while VariableList<T> holds an observable list that is kept as
 * the same instance and refilled. Both take a snapshot of their value before the first change and
 * can restore it, and SetInitialValue writes to the snapshot when one exists.
 */
using System;
using System.Collections.Generic;
using Core;
using EncodedStrings;
using LogicToolkit.Operations;
using UnityEngine;
using UnityEngine.Pool;

namespace LogicToolkit
{
    public abstract class VariableBase<T> : Variable, IValueContainer<T>
    {
        public abstract T GetValue();
        public abstract bool SetValueWithoutNotify(in T value);

        public bool SetValue(in T value)
        {
            // Change is raised only when the setter reports a difference, so writing an equal
            // value is silent.
            if (SetValueWithoutNotify(value))
            {
                RaiseValueChanged();
                return true;
            }

            return false;
        }

        protected override object GetObject()
        {
            return GetValue();
        }
        
        public override Type GetValueType()
        {
            return typeof(T);
        }

        public override bool SetValueWithoutNotify(object value)
        {
            // A failed cast, including unboxing null to a value type, or any exception from the
            // typed setter is turned into false.
            try
            {
                return SetValueWithoutNotify((T)value);
            }
            catch
            {
                return false;
            }
        }

        public override bool SetValueWithoutNotify(IValueGetter valueGetter)
        {
            // Values the getter cannot supply as T leave the variable unchanged.
            if (valueGetter.TryGetValue<T>(out var value))
            {
                return SetValueWithoutNotify(value);
            }

            return false;
        }

        protected override string GetString()
        {
            var value = GetValue();
            return NullHelper<T>.ToStringOrNull(value, StringTable.GetString123());
        }
    }

    [Serializable]
    [TargetFieldName("_Value")]
    public class Variable<T> : VariableBase<T>
    {
        private static readonly EqualityComparer<T> comparer = EqualityComparer<T>.Default;

        [SerializeField]
        private T _Value;

        private bool hasStoredDefaults = false;
        private T defaultValue;

        public override T GetValue()
        {
            return _Value;
        }

        public override bool SetValueWithoutNotify(in T value)
        {
            // Compared with EqualityComparer<T>.Default, so an equal value changes nothing and
            // takes no snapshot.
            if (!comparer.Equals(_Value, value))
            {
                StoreDefaults();
                _Value = value;
                return true;
            }

            return false;
        }

        protected internal override void StoreDefaults()
        {
            // Only the first change after a restore takes a snapshot, so defaultValue holds the
            // value from before any edits.
            if (!hasStoredDefaults)
            {
                defaultValue = _Value;
                hasStoredDefaults = true;
            }
        }

        protected internal override void RestoreDefaults()
        {
            // Restores the value, clears the flag so the next edit takes a new snapshot, and
            // raises change even if the value was already equal.
            if (hasStoredDefaults)
            {
                _Value = defaultValue;
                hasStoredDefaults = false;
                RaiseValueChanged();
            }
        }

        public override bool SetDefaultWithoutNotify()
        {
            return SetValueWithoutNotify(default);
        }

        /// <summary>
        /// Example: with _Value 5, SetValue(7) stores default 5; SetInitialValue(10) then replaces
        /// the default with 10 and leaves 7 current; RestoreDefaults then sets 10. Without a
        /// snapshot it writes _Value directly and raises no change.
        /// </summary>
        protected internal override bool SetInitialValue(IValueGetter valueGetter)
        {
            if (valueGetter.TryGetValue<T>(out var value))
            {
                if (hasStoredDefaults)
                {
                    defaultValue = value;
                }
                else
                {
                    _Value = value;
                }

                return true;
            }

            return false;
        }
    }

    [Serializable]
    [TargetFieldName("_Values")]
    public class VariableList<T> : VariableBase<IList<T>>
    {
        [SerializeField]
        private ObservableList<T> _Values = new();

        private List<T> _Backup = null;
        private Action _ValueChanged = null;

        public override IList<T> GetValue()
        {
            // Subscribes RaiseValueChanged to the list on first access and keeps the delegate, so
            // it is never added twice.
            if (_ValueChanged == null)
            {
                _ValueChanged = RaiseValueChanged;
                _Values.AddChangedHandler(_ValueChanged);
            }

            return _Values;
        }

        protected internal override void StoreDefaults()
        {
            if (_Backup == null)
            {
                // The backup comes from CollectionPool and is returned to it when defaults are
                // restored.
                _Backup = CollectionPool<List<T>, T>.Get();
                _Backup.AddRange(_Values);
            }
        }

        protected internal override void RestoreDefaults()
        {
            if (_Backup != null)
            {
                _Values.Clear();
                _Values.AddRange(_Backup);
                CollectionPool<List<T>, T>.Release(_Backup);
                _Backup = null;
            }
        }

        public override bool SetValueWithoutNotify(in IList<T> value)
        {
            // Null is treated as an empty list. Only the reference is compared, so any other list
            // instance counts as a change even with equal contents, while passing this list back
            // returns false.
            var newValue = value ?? Array.Empty<T>();
            if (!ReferenceEquals(_Values, newValue))
            {
                StoreDefaults();
                SetValueInternal(newValue);
                return true;
            }

            return false;
        }

        public override bool SetDefaultWithoutNotify()
        {
            return SetValueWithoutNotify(Array.Empty<T>());
        }

        private void SetValueInternal(IList<T> newValue)
        {
            // Notifications are paused during Clear and AddRange and re-enabled in finally even if
            // copying throws; the caller decides whether to raise one change afterwards.
            _Values.SetNotifying(false);
            try
            {
                _Values.Clear();
                _Values.AddRange(newValue);
            }
            finally
            {
                _Values.SetNotifying(true);
            }
        }

        protected internal override bool SetInitialValue(IValueGetter valueGetter)
        {
            if (valueGetter.TryGetValue<IList<T>>(out var newValue))
            {
                if (_Backup != null)
                {
                    _Backup.Clear();
                    _Backup.AddRange(newValue);
                }
                else
                {
                    SetValueInternal(newValue);
                }

                return true;
            }

            return false;
        }
    }
}
