// Stand-in for Unity's UnityEditor.AnimatedValues: a value that moves towards its target on each editor
// tick at 'speed' per second, raising valueChanged while it moves.
using System;
using UnityEngine;
using UnityEngine.Events;

namespace UnityEditor.AnimatedValues
{
    public abstract class BaseAnimValue<T> : ISerializationCallbackReceiver
    {
        T m_Start;
        [SerializeField] T m_Target;
        double m_LerpPosition = 1.0;
        double m_LastTime;
        bool m_Animating;

        public float speed = 2f;

        [NonSerialized] public UnityEvent valueChanged = new UnityEvent();

        protected BaseAnimValue(T value)
        {
            m_Start = value;
            m_Target = value;
        }

        protected BaseAnimValue(T value, UnityAction callback) : this(value)
        {
            valueChanged.AddListener(callback);
        }

        public bool isAnimating => m_Animating;

        protected float lerpPosition
        {
            get
            {
                var t = 1.0 - m_LerpPosition;
                return (float)(1.0 - t * t * t * t);
            }
        }

        protected T start => m_Start;

        public T target
        {
            get => m_Target;
            set
            {
                if (Equals(m_Target, value)) return;
                BeginAnimating(value, this.value);
            }
        }

        public T value
        {
            get => GetValue();
            set => StopAnim(value);
        }

        protected abstract T GetValue();

        protected void BeginAnimating(T newTarget, T newStart)
        {
            m_Start = newStart;
            m_Target = newTarget;
            m_LerpPosition = 0.0;
            m_LastTime = EditorApplication.timeSinceStartup;
            if (!m_Animating)
            {
                m_Animating = true;
                EditorApplication.update += Update;
            }
        }

        void Update()
        {
            var now = EditorApplication.timeSinceStartup;
            // In this stub each tick advances by at least 1/60 s, so an animation still ends when
            // editor time does not move between ticks; Unity advances by the measured time alone.
            // At the default speed of 2 that is at most 30 ticks from start to target.
            var delta = Math.Max(now - m_LastTime, 1.0 / 60.0);
            m_LastTime = now;
            m_LerpPosition = Math.Min(1.0, m_LerpPosition + delta * speed);
            if (m_LerpPosition >= 1.0) StopAnim(m_Target);
            else valueChanged?.Invoke();
        }

        protected void StopAnim(T newValue)
        {
            var changed = !Equals(newValue, GetValue()) || m_LerpPosition < 1.0;
            m_Target = newValue;
            m_Start = newValue;
            m_LerpPosition = 1.0;
            if (m_Animating)
            {
                m_Animating = false;
                EditorApplication.update -= Update;
            }
            if (changed) valueChanged?.Invoke();
        }

        public void OnBeforeSerialize() { }

        public void OnAfterDeserialize()
        {
            m_Start = m_Target;
            m_LerpPosition = 1.0;
        }
    }

    public abstract class BaseAnimValueNonAlloc<T> : BaseAnimValue<T>
    {
        protected BaseAnimValueNonAlloc(T value) : base(value) { }

        protected BaseAnimValueNonAlloc(T value, UnityAction callback) : base(value, callback) { }
    }

    [Serializable]
    public class AnimBool : BaseAnimValueNonAlloc<bool>
    {
        public AnimBool() : base(false) { }

        public AnimBool(bool value) : base(value) { }

        public AnimBool(UnityAction callback) : base(false, callback) { }

        public AnimBool(bool value, UnityAction callback) : base(value, callback) { }

        public float faded
        {
            get => target ? lerpPosition : 1f - lerpPosition;
        }

        protected override bool GetValue() => faded > 0f;

        public float Fade(float from, float to) => Mathf.LerpUnclamped(from, to, faded);
    }
}
