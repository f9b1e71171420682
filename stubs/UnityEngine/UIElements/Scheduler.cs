// Stand-in for Unity's UIElements scheduler (IVisualElementScheduler, IVisualElementScheduledItem, TimerState): items run on the UI tick
// (UIElementsHost.Tick) while their element is in a panel.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    /// <summary>
    /// Scheduled items sit in one static list that UIElementsHost.Tick drives through Update.
    /// Update works on a copy of the list, so callbacks can Pause or schedule items while it runs.
    /// Items whose element has no panel are skipped but stay in the list. An item is removed once
    /// Tick reports it finished.
    /// </summary>
    public struct TimerState : IEquatable<TimerState>
    {
        public long start { get; set; }
        public long now { get; set; }
        public long deltaTime => now - start;

        public bool Equals(TimerState other) => start == other.start && now == other.now;
        public override bool Equals(object obj) => obj is TimerState other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(start, now);
        public static bool operator ==(TimerState a, TimerState b) => a.Equals(b);
        public static bool operator !=(TimerState a, TimerState b) => !a.Equals(b);
    }

    public interface IVisualElementScheduler
    {
        IVisualElementScheduledItem Execute(Action<TimerState> timerUpdateEvent);
        IVisualElementScheduledItem Execute(Action updateEvent);
    }

    public interface IVisualElementScheduledItem
    {
        VisualElement element { get; }
        bool isActive { get; }
        void Resume();
        void Pause();
        void ExecuteLater(long delayMs);
        IVisualElementScheduledItem StartingIn(long delayMs);
        IVisualElementScheduledItem Every(long intervalMs);
        IVisualElementScheduledItem Until(Func<bool> stopCondition);
        IVisualElementScheduledItem ForDuration(long durationMs);
    }

    internal static class Scheduler
    {
        internal sealed class Item : IVisualElementScheduledItem
        {
            public Action<TimerState> callback;
            public long startMs;
            public long delayMs;
            public long intervalMs;
            public long lastRunMs = -1;
            public long durationMs = -1;
            public Func<bool> until;
            public bool active;

            public VisualElement element { get; set; }
            public bool isActive => active;

            public void Resume()
            {
                if (active)
                    return;
                active = true;
                startMs = UIElementsHost.timeMs;
                lastRunMs = -1;
                s_Items.Add(this);
            }

            public void Pause()
            {
                if (!active)
                    return;
                active = false;
                s_Items.Remove(this);
            }

            public void ExecuteLater(long delay)
            {
                Pause();
                delayMs = delay;
                Resume();
            }

            public IVisualElementScheduledItem StartingIn(long delay)
            {
                delayMs = delay;
                return this;
            }

            public IVisualElementScheduledItem Every(long interval)
            {
                intervalMs = interval;
                return this;
            }

            public IVisualElementScheduledItem Until(Func<bool> stopCondition)
            {
                until = stopCondition;
                return this;
            }

            public IVisualElementScheduledItem ForDuration(long duration)
            {
                durationMs = duration;
                return this;
            }

            bool repeats => intervalMs > 0 || until != null || durationMs >= 0;

            /// <summary>Runs the item if it is due; returns false when it is finished.</summary>
            public bool Tick(long now)
            {
                if (until != null && until())
                    return false;
                if (durationMs >= 0 && now - startMs > delayMs + durationMs)
                    return false;
                if (now - startMs < delayMs)
                    return true;
                if (lastRunMs >= 0 && now - lastRunMs < intervalMs)
                    return true;
                var state = new TimerState { start = lastRunMs >= 0 ? lastRunMs : startMs + delayMs, now = now };
                lastRunMs = now;
                callback?.Invoke(state);
                return repeats && active;
            }
        }

        static readonly List<Item> s_Items = new List<Item>();

        internal static IVisualElementScheduledItem Schedule(VisualElement element, Action<TimerState> callback)
        {
            var item = new Item { element = element, callback = callback };
            item.Resume();
            return item;
        }

        internal static void Update(long now)
        {
            foreach (var item in s_Items.ToArray())
            {
                if (!item.active || item.element == null || item.element.panel == null)
                    continue;
                bool keep;
                try
                {
                    keep = item.Tick(now);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    keep = item.active;
                }
                if (!keep && item.active)
                {
                    item.active = false;
                    s_Items.Remove(item);
                }
            }
        }
    }
}
