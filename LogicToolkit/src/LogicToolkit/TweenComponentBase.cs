/*
 * Moves a value from a start value to a target value over the WaitForSeconds duration. Activation
 * captures the start value, target and mode. Each progress update is clamped, shaped by the mode,
 * eased, interpolated and written through SetValue.
 */
using Core;
using UnityEngine;

namespace LogicToolkit
{
    [DisallowedTypes()]
    public abstract class TweenComponentBase<T> : WaitForSeconds
    {
        [SerializeField]
        [FieldOrder(1)]
        private InputField<T> _To;
        [SerializeField]
        private InputField<TweenMode> _Mode = new InputField<TweenMode>();
        [SerializeField]
        private ManagedReference<IEasingFunction> _EasingFunction = new ManagedReference<IEasingFunction>(new EaseLinear());
        [SerializeField]
        private Interpolation<T> _Intarpolator = new Interpolation<T>();

        private T _FromValue;
        private T _ToValue;
        private TweenMode _Mode_;

        #region implementation

        protected override void OnActivated()
        {
            _FromValue = GetFromValue();
            _ToValue = _To.Value;
            _Mode_ = _Mode.Value;

            base.OnActivated();
        }

        protected override void OnProgress(float progress)
        {
            progress = Mathf.Clamp01(progress);

            // PingPong goes out and back within one run: 0.25 becomes 0.5, 0.5 becomes 1, 0.75
            // becomes 0.5 and 1 becomes 0. With linear easing, the value therefore ends back at
            // the start.
            switch (_Mode_)
            {
                case TweenMode.Normal:
                    break;

                case TweenMode.PingPong:
                    if (progress < .5f)
                    {
                        progress *= 2f;
                    }
                    else
                    {
                        progress = 1f - (progress - .5f) * 2f;
                    }
                    break;
            }

            var easingFunction = _EasingFunction.GetManagedReference();
            // With no easing function set, progress is used as the mode shaped it.
            if (easingFunction != null)
            {
                progress = easingFunction.Ease(progress);
            }

            var value = _Intarpolator.Interpolate(_FromValue, _ToValue, progress);
            SetValue(value);
        }

        #endregion

        protected abstract T GetFromValue();
        protected abstract void SetValue(T value);
    }
}
