/*
 * Tween base for a value on an object taken from an input field. The target is read once per
 * activation, and reads and writes of the tweened value go to abstract methods that take that
 * target. A null target gives default as the start value and ignores writes.
 */
using System;
using UnityEngine;

namespace LogicToolkit
{
    [Serializable]
    public abstract class TweenComponent<TTarget, TInputField, T> : TweenComponentBase<T>
        where TTarget : class
        where TInputField : InputFieldBase<TTarget>, new()
    {
        [SerializeField]
        [FieldOrder(-1)]
        private TInputField _Target = new TInputField();

        private TTarget _TargetValue;

        #region implementation

        protected override void OnActivated()
        {
            // The target must be cached before base.OnActivated, because TweenComponentBase reads
            // the start value through GetFromValue there.
            _TargetValue = _Target.Value;

            base.OnActivated();
        }

        protected sealed override T GetFromValue()
        {
            if (_TargetValue != null)
            {
                return GetFromValue(_TargetValue);
            }

            return default;
        }

        protected sealed override void SetValue(T value)
        {
            if (_TargetValue != null)
            {
                SetValue(_TargetValue, value);
            }
        }

        #endregion

        protected abstract T GetFromValue(TTarget target);
        protected abstract void SetValue(TTarget target, T value);
    }
}
