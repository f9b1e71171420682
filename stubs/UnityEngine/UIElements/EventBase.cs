// Stand-in for Unity's UIElements event base types (EventBase, EventBase<T> with its pool, IEventHandler, CallbackEventHandler):
// callbacks are kept per handler and events are dispatched trickle-down, at target, then bubble-up.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public enum TrickleDown
    {
        NoTrickleDown = 0,
        TrickleDown = 1
    }

    public enum PropagationPhase
    {
        None = 0,
        TrickleDown = 1,
        AtTarget = 2,
        DefaultActionAtTarget = 5,
        BubbleUp = 3,
        DefaultAction = 4
    }

    public delegate void EventCallback<in TEventType>(TEventType evt);
    public delegate void EventCallback<in TEventType, in TCallbackArgs>(TEventType evt, TCallbackArgs userArgs);

    public interface IEventHandler
    {
        void SendEvent(EventBase e);
        void HandleEvent(EventBase evt);
        bool HasTrickleDownHandlers();
        bool HasBubbleUpHandlers();
    }

    public abstract class EventBase : IDisposable
    {
        static long s_LastTypeId;
        static ulong s_NextEventId;

        protected static long RegisterEventType() => ++s_LastTypeId;

        IEventHandler m_CurrentTarget;

        protected EventBase()
        {
            Init();
        }

        public virtual long eventTypeId => -1;
        public long timestamp { get; private set; }
        internal ulong eventId { get; private set; }
        public bool bubbles { get; protected set; }
        public bool tricklesDown { get; protected set; }
        public IEventHandler target { get; set; }
        public bool isPropagationStopped { get; private set; }
        public bool isImmediatePropagationStopped { get; private set; }
        public bool isDefaultPrevented { get; private set; }
        public PropagationPhase propagationPhase { get; internal set; }
        public bool dispatch { get; internal set; }
        public Event imguiEvent { get; protected set; }
        public Vector2 originalMousePosition { get; protected set; }
        internal bool pooled { get; set; }

        public virtual IEventHandler currentTarget
        {
            get => m_CurrentTarget;
            internal set
            {
                m_CurrentTarget = value;
                OnCurrentTargetChanged();
            }
        }

        internal virtual void OnCurrentTargetChanged() { }

        public void StopPropagation() => isPropagationStopped = true;

        public void StopImmediatePropagation()
        {
            isPropagationStopped = true;
            isImmediatePropagationStopped = true;
        }

        public void PreventDefault() => isDefaultPrevented = true;

        protected virtual void Init()
        {
            // Milliseconds since the system started here; Unity stamps events with time since the
            // application started.
            timestamp = Environment.TickCount64;
            eventId = ++s_NextEventId;
            bubbles = false;
            tricklesDown = false;
            target = null;
            m_CurrentTarget = null;
            isPropagationStopped = false;
            isImmediatePropagationStopped = false;
            isDefaultPrevented = false;
            propagationPhase = PropagationPhase.None;
            dispatch = false;
            imguiEvent = null;
            originalMousePosition = Vector2.zero;
        }

        protected void LocalInit() => Init();

        public abstract void Dispose();
    }

    public abstract class EventBase<T> : EventBase where T : EventBase<T>, new()
    {
        static readonly long s_TypeId = RegisterEventType();
        static readonly Stack<T> s_Pool = new Stack<T>();

        public static long TypeId() => s_TypeId;

        public override long eventTypeId => s_TypeId;

        public static T GetPooled()
        {
            T t;
            lock (s_Pool)
                t = s_Pool.Count > 0 ? s_Pool.Pop() : new T();
            t.Init();
            t.pooled = true;
            return t;
        }

        public override void Dispose()
        {
            if (!pooled)
                return;
            pooled = false;
            Init();
            lock (s_Pool)
                s_Pool.Push((T)this);
        }
    }

    public abstract class CallbackEventHandler : IEventHandler
    {
        sealed class Entry
        {
            public Type eventType;
            public Delegate callback;
            public object userArgs;
            public TrickleDown phase;
            public bool once;
            public Action<EventBase> invoke;
        }

        List<Entry> m_Callbacks;

        public void RegisterCallback<TEventType>(EventCallback<TEventType> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown)
            where TEventType : EventBase<TEventType>, new()
        {
            AddEntry(typeof(TEventType), callback, null, useTrickleDown, false, e => callback((TEventType)e));
        }

        public void RegisterCallbackOnce<TEventType>(EventCallback<TEventType> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown)
            where TEventType : EventBase<TEventType>, new()
        {
            AddEntry(typeof(TEventType), callback, null, useTrickleDown, true, e => callback((TEventType)e));
        }

        public void RegisterCallback<TEventType, TUserArgsType>(EventCallback<TEventType, TUserArgsType> callback, TUserArgsType userArgs, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown)
            where TEventType : EventBase<TEventType>, new()
        {
            AddEntry(typeof(TEventType), callback, userArgs, useTrickleDown, false, e => callback((TEventType)e, userArgs));
        }

        public void RegisterCallbackOnce<TEventType, TUserArgsType>(EventCallback<TEventType, TUserArgsType> callback, TUserArgsType userArgs, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown)
            where TEventType : EventBase<TEventType>, new()
        {
            AddEntry(typeof(TEventType), callback, userArgs, useTrickleDown, true, e => callback((TEventType)e, userArgs));
        }

        public void UnregisterCallback<TEventType>(EventCallback<TEventType> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown)
            where TEventType : EventBase<TEventType>, new()
        {
            RemoveEntry(typeof(TEventType), callback, useTrickleDown);
        }

        public void UnregisterCallback<TEventType, TUserArgsType>(EventCallback<TEventType, TUserArgsType> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown)
            where TEventType : EventBase<TEventType>, new()
        {
            RemoveEntry(typeof(TEventType), callback, useTrickleDown);
        }

        void AddEntry(Type eventType, Delegate callback, object userArgs, TrickleDown phase, bool once, Action<EventBase> invoke)
        {
            if (callback == null)
                return;
            m_Callbacks ??= new List<Entry>();
            foreach (var e in m_Callbacks)
            {
                if (e.eventType == eventType && e.phase == phase && Equals(e.callback, callback))
                {
                    // Registering the same callback again only replaces its user arguments, as Unity does.
                    e.userArgs = userArgs;
                    e.invoke = invoke;
                    e.once = once;
                    return;
                }
            }
            m_Callbacks.Add(new Entry { eventType = eventType, callback = callback, userArgs = userArgs, phase = phase, once = once, invoke = invoke });
        }

        void RemoveEntry(Type eventType, Delegate callback, TrickleDown phase)
        {
            if (m_Callbacks == null || callback == null)
                return;
            for (int i = 0; i < m_Callbacks.Count; i++)
            {
                var e = m_Callbacks[i];
                if (e.eventType == eventType && e.phase == phase && Equals(e.callback, callback))
                {
                    m_Callbacks.RemoveAt(i);
                    return;
                }
            }
        }

        public bool HasTrickleDownHandlers() => HasHandlers(TrickleDown.TrickleDown);
        public bool HasBubbleUpHandlers() => HasHandlers(TrickleDown.NoTrickleDown);

        bool HasHandlers(TrickleDown phase)
        {
            if (m_Callbacks == null)
                return false;
            foreach (var e in m_Callbacks)
                if (e.phase == phase)
                    return true;
            return false;
        }

        /// <summary>Invokes this handler's callbacks registered for the event's type and phase.</summary>
        internal void InvokeCallbacks(EventBase evt, TrickleDown phase)
        {
            if (m_Callbacks == null || m_Callbacks.Count == 0)
                return;
            var type = evt.GetType();
            foreach (var e in m_Callbacks.ToArray())
            {
                if (evt.isImmediatePropagationStopped)
                    return;
                // IsAssignableFrom lets a callback registered for a base event type also run for
                // derived events, while Unity matches on the exact event type.
                if (e.phase != phase || !e.eventType.IsAssignableFrom(type) || !m_Callbacks.Contains(e))
                    continue;
                if (e.once)
                    m_Callbacks.Remove(e);
                e.invoke(evt);
            }
        }

        public virtual void HandleEvent(EventBase evt)
        {
            if (evt == null)
                return;
            switch (evt.propagationPhase)
            {
                case PropagationPhase.TrickleDown:
                    InvokeCallbacks(evt, TrickleDown.TrickleDown);
                    if (!evt.isPropagationStopped)
                        HandleEventTrickleDown(evt);
                    break;
                case PropagationPhase.AtTarget:
                    InvokeCallbacks(evt, TrickleDown.TrickleDown);
                    InvokeCallbacks(evt, TrickleDown.NoTrickleDown);
                    break;
                case PropagationPhase.BubbleUp:
                    InvokeCallbacks(evt, TrickleDown.NoTrickleDown);
                    break;
                case PropagationPhase.DefaultActionAtTarget:
                case PropagationPhase.DefaultAction:
                    if (!evt.isDefaultPrevented)
                        HandleEventBubbleUp(evt);
                    break;
            }
        }

        public abstract void SendEvent(EventBase e);

        /// <summary>Called for each element on the event's way up (the default action), unless the default was prevented.</summary>
        protected virtual void HandleEventBubbleUp(EventBase evt) { }

        /// <summary>Called for each element on the event's way down.</summary>
        protected virtual void HandleEventTrickleDown(EventBase evt) { }

        internal void CallHandleEventBubbleUp(EventBase evt) => HandleEventBubbleUp(evt);

        /// <summary>Tells bindings that a bindable property of this handler changed.</summary>
        protected void NotifyPropertyChanged(in BindingId property)
        {
            using (var evt = PropertyChangedEvent.GetPooled(property))
            {
                evt.target = this;
                SendEvent(evt);
            }
        }
    }

    /// <summary>Identifies a bindable property.</summary>
    public readonly struct BindingId : IEquatable<BindingId>
    {
        readonly string m_Path;

        public BindingId(string path) => m_Path = path;

        public static implicit operator BindingId(string name) => new BindingId(name);
        public static implicit operator string(BindingId vep) => vep.m_Path;

        public bool Equals(BindingId other) => m_Path == other.m_Path;
        public override bool Equals(object obj) => obj is BindingId other && Equals(other);
        public override int GetHashCode() => m_Path?.GetHashCode() ?? 0;
        public override string ToString() => m_Path;
        public static bool operator ==(BindingId lhs, BindingId rhs) => lhs.Equals(rhs);
        public static bool operator !=(BindingId lhs, BindingId rhs) => !lhs.Equals(rhs);
    }

    /// <summary>Sent when a bindable property changed (NotifyPropertyChanged).</summary>
    public sealed class PropertyChangedEvent : EventBase<PropertyChangedEvent>
    {
        public BindingId property { get; private set; }

        public static PropertyChangedEvent GetPooled(in BindingId propertyName)
        {
            var e = GetPooled();
            e.property = propertyName;
            return e;
        }

        protected override void Init()
        {
            base.Init();
            bubbles = false;
            tricklesDown = false;
            property = default;
        }
    }
}
