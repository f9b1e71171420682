/*
 * A minimal bindable element that holds one value of type T. Assigning value raises a pooled
 * ChangeEvent with the old and new values, but only when the default equality comparer sees a
 * difference. SetValueWithoutNotify stores the value without raising any event.
 */
using System;
using System.Collections.Generic;
using UnityEngine.UIElements;

namespace Controls
{
    internal class BindableValueField<T> : BindableElement, INotifyValueChanged<T>
    {
        T m_Value;
        public virtual T value
        {
            get => m_Value;
            set
            {
                if (!EqualityComparer<T>.Default.Equals(m_Value, value))
                {
                    using (ChangeEvent<T> pooled = ChangeEvent<T>.GetPooled(m_Value, value))
                    {
                        SetValueWithoutNotify(value);
                        pooled.target = this;
                        SendEvent(pooled);
                    }
                }
            }
        }

        public virtual void SetValueWithoutNotify(T value)
        {
            this.m_Value = value;
        }
    }
}
