// Stand-in for Unity's UnityEngine.UIElements.Experimental animations (ITransitionAnimations, ValueAnimation<T>, Easing): values are
// interpolated on the UI tick through the element's scheduler.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements.Experimental
{
    public interface ITransitionAnimations
    {
        ValueAnimation<float> Start(float from, float to, int durationMs, Action<VisualElement, float> onValueChanged);
        ValueAnimation<Color> Start(Color from, Color to, int durationMs, Action<VisualElement, Color> onValueChanged);
        ValueAnimation<Vector3> Start(Vector3 from, Vector3 to, int durationMs, Action<VisualElement, Vector3> onValueChanged);
        ValueAnimation<Vector2> Start(Vector2 from, Vector2 to, int durationMs, Action<VisualElement, Vector2> onValueChanged);
        ValueAnimation<float> Start(Func<VisualElement, float> fromValueGetter, float to, int durationMs, Action<VisualElement, float> onValueChanged);
        ValueAnimation<Color> Start(Func<VisualElement, Color> fromValueGetter, Color to, int durationMs, Action<VisualElement, Color> onValueChanged);
        ValueAnimation<Vector3> Start(Func<VisualElement, Vector3> fromValueGetter, Vector3 to, int durationMs, Action<VisualElement, Vector3> onValueChanged);
        ValueAnimation<Vector2> Start(Func<VisualElement, Vector2> fromValueGetter, Vector2 to, int durationMs, Action<VisualElement, Vector2> onValueChanged);
        ValueAnimation<float> Scale(float to, int duration);
        ValueAnimation<Vector3> Position(Vector3 to, int duration);
    }

    public static class Easing
    {
        public static float Linear(float t) => t;
        public static float OutQuad(float t) => t * (2 - t);
        public static float InQuad(float t) => t * t;
    }

    public sealed class ValueAnimation<T>
    {
        readonly List<Action> m_OnCompleted = new List<Action>();
        IVisualElementScheduledItem m_Item;
        long m_StartMs;
        bool m_HasFrom;

        public ValueAnimation() { }

        public int durationMs { get; set; }
        public Func<float, float> easingCurve { get; set; } = Easing.OutQuad;
        public bool isRunning { get; private set; }
        public bool autoRecycle { get; set; }
        public T from { get; set; }
        public T to { get; set; }
        public Func<VisualElement, T> initialValue { get; set; }
        public Func<T, T, float, T> interpolator { get; set; }
        public Action<VisualElement, T> valueUpdated { get; set; }
        public Action onAnimationCompleted { get; set; }
        internal VisualElement owner { get; set; }

        public static ValueAnimation<T> Create(VisualElement e, Func<T, T, float, T> interpolator) =>
            new ValueAnimation<T> { owner = e, interpolator = interpolator };

        public ValueAnimation<T> Ease(Func<float, float> easing)
        {
            easingCurve = easing;
            return this;
        }

        public ValueAnimation<T> OnCompleted(Action callback)
        {
            if (callback != null)
                m_OnCompleted.Add(callback);
            return this;
        }

        public ValueAnimation<T> KeepAlive()
        {
            autoRecycle = false;
            return this;
        }

        internal ValueAnimation<T> From(T value)
        {
            from = value;
            m_HasFrom = true;
            return this;
        }

        public void Start()
        {
            if (owner == null)
                return;
            if (!m_HasFrom && initialValue != null)
                from = initialValue(owner);
            m_StartMs = UIElementsHost.timeMs;
            isRunning = true;
            m_Item?.Pause();
            m_Item = owner.schedule.Execute(Step).Until(() => !isRunning);
        }

        void Step(TimerState state)
        {
            if (!isRunning)
                return;
            float t = durationMs <= 0 ? 1f : Math.Clamp((state.now - m_StartMs) / (float)durationMs, 0f, 1f);
            var eased = easingCurve != null ? easingCurve(t) : t;
            if (interpolator != null)
                valueUpdated?.Invoke(owner, interpolator(from, to, eased));
            if (t >= 1f)
                Stop();
        }

        public void Stop()
        {
            if (!isRunning)
                return;
            isRunning = false;
            m_Item?.Pause();
            onAnimationCompleted?.Invoke();
            foreach (var c in m_OnCompleted.ToArray())
                c();
        }

        /// <summary>
        /// Recycle only stops the animation in this stub, and autoRecycle is never read, whereas
        /// Unity returns a recycled animation to a pool and recycles it on completion when
        /// autoRecycle is set.
        /// </summary>
        public void Recycle() => Stop();
    }

    internal sealed class TransitionAnimations : ITransitionAnimations
    {
        readonly VisualElement m_Element;

        public TransitionAnimations(VisualElement element) => m_Element = element;

        static float Lerp(float a, float b, float t) => a + (b - a) * t;

        ValueAnimation<TV> Make<TV>(Func<VisualElement, TV> getter, TV from, bool hasFrom, TV to, int durationMs, Action<VisualElement, TV> onValueChanged, Func<TV, TV, float, TV> lerp)
        {
            var a = ValueAnimation<TV>.Create(m_Element, lerp);
            a.durationMs = durationMs;
            a.to = to;
            a.valueUpdated = onValueChanged;
            if (hasFrom)
                a.From(from);
            else
                a.initialValue = getter;
            a.Start();
            return a;
        }

        public ValueAnimation<float> Start(float from, float to, int durationMs, Action<VisualElement, float> onValueChanged) =>
            Make(null, from, true, to, durationMs, onValueChanged, Lerp);

        public ValueAnimation<Color> Start(Color from, Color to, int durationMs, Action<VisualElement, Color> onValueChanged) =>
            Make(null, from, true, to, durationMs, onValueChanged, Color.LerpUnclamped);

        public ValueAnimation<Vector3> Start(Vector3 from, Vector3 to, int durationMs, Action<VisualElement, Vector3> onValueChanged) =>
            Make(null, from, true, to, durationMs, onValueChanged, Vector3.LerpUnclamped);

        public ValueAnimation<Vector2> Start(Vector2 from, Vector2 to, int durationMs, Action<VisualElement, Vector2> onValueChanged) =>
            Make(null, from, true, to, durationMs, onValueChanged, Vector2.LerpUnclamped);

        public ValueAnimation<float> Start(Func<VisualElement, float> fromValueGetter, float to, int durationMs, Action<VisualElement, float> onValueChanged) =>
            Make(fromValueGetter, default, false, to, durationMs, onValueChanged, Lerp);

        public ValueAnimation<Color> Start(Func<VisualElement, Color> fromValueGetter, Color to, int durationMs, Action<VisualElement, Color> onValueChanged) =>
            Make(fromValueGetter, default, false, to, durationMs, onValueChanged, Color.LerpUnclamped);

        public ValueAnimation<Vector3> Start(Func<VisualElement, Vector3> fromValueGetter, Vector3 to, int durationMs, Action<VisualElement, Vector3> onValueChanged) =>
            Make(fromValueGetter, default, false, to, durationMs, onValueChanged, Vector3.LerpUnclamped);

        public ValueAnimation<Vector2> Start(Func<VisualElement, Vector2> fromValueGetter, Vector2 to, int durationMs, Action<VisualElement, Vector2> onValueChanged) =>
            Make(fromValueGetter, default, false, to, durationMs, onValueChanged, Vector2.LerpUnclamped);

        public ValueAnimation<float> Scale(float to, int duration) =>
            Start(e => e.transform.scale.x, to, duration, (e, s) => e.transform.scale = new Vector3(s, s, s));

        public ValueAnimation<Vector3> Position(Vector3 to, int duration) =>
            Start(e => e.transform.position, to, duration, (e, p) => e.transform.position = p);
    }
}
