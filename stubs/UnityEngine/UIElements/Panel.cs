// Stand-in for Unity's UIElements panel (IPanel), event dispatcher, focus controller, mouse/pointer capture and contextual menu manager,
// plus the stand-in's own entry points (UIElementsHost) that the editor stand-in calls to make panels and to run the UI tick.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine.UIElements
{
    public enum ContextType
    {
        Player = 0,
        Editor = 1
    }

    public interface IPanel : IDisposable
    {
        VisualElement visualTree { get; }
        EventDispatcher dispatcher { get; }
        ContextType contextType { get; }
        FocusController focusController { get; }
        ContextualMenuManager contextualMenuManager { get; }
        VisualElement Pick(Vector2 point);
        VisualElement Pick(Vector2 point, List<VisualElement> picked);
    }

    /// <summary>The stand-in's panel: the root of an element tree (an editor window's or a runtime document's).</summary>
    public sealed class Panel : IPanel
    {
        internal readonly HashSet<VisualElement> m_Elements = new HashSet<VisualElement>();
        readonly VisualElement m_Root;

        public Panel(ContextType contextType, string name = null)
        {
            this.contextType = contextType;
            this.name = name;
            focusController = new FocusController(this);
            contextualMenuManager = new ContextualMenuManager();
            dispatcher = EventDispatcher.instance;
            m_Root = new VisualElement { name = name ?? "rootVisualContainer", pickingMode = PickingMode.Ignore };
            m_Root.SetPanel(this);
            UIElementsHost.Register(this);
        }

        public string name { get; }
        public VisualElement visualTree => m_Root;
        public EventDispatcher dispatcher { get; }
        public ContextType contextType { get; }
        public FocusController focusController { get; }
        public ContextualMenuManager contextualMenuManager { get; set; }
        /// <summary>What opened the panel (an editor window, for example), set by the host.</summary>
        public object ownerObject { get; set; }
        public bool disposed { get; private set; }

        internal void OnElementEntering(VisualElement e)
        {
            m_Elements.Add(e);
            e.m_NeedsFirstGeometry = true;
            if (e.generateVisualContent != null)
                e.m_RepaintPending = true;
        }

        internal void OnElementLeaving(VisualElement e)
        {
            m_Elements.Remove(e);
            if (focusController.focusedElement == e)
                focusController.SetFocusedElement(null);
            MouseCaptureController.OnElementLeaving(e);
        }

        public VisualElement Pick(Vector2 point) => Pick(point, null);

        /// <summary>
        /// Sends an input event to this panel as the host's input would arrive: an event without a target goes to the element that
        /// captured the pointer, else (mouse and pointer events) to the element under its position, else (keys, commands, navigation)
        /// to the focused element, else to the root.
        /// </summary>
        public void SendEvent(EventBase e)
        {
            if (e == null)
                return;
            var target = e.target as VisualElement;
            if (target == null)
            {
                Vector2? position = e is IMouseEvent me ? me.mousePosition : e is IPointerEvent pe ? (Vector2)pe.position : (Vector2?)null;
                if (position.HasValue)
                {
                    int pointerId = e is IPointerEvent ppe ? ppe.pointerId : PointerId.mousePointerId;
                    target = MouseCaptureController.GetCapture(pointerId) as VisualElement;
                    if (target == null || target.panel != this)
                        target = Pick(position.Value);
                }
                else
                {
                    target = focusController.focusedElement as VisualElement;
                }
                target ??= m_Root;
                e.target = target;
            }
            target.SendEvent(e);

            // As Unity's panel does for the mouse: a pointer event is followed by its mouse event (unless its default was prevented),
            // and a press and release on the same element make a click.
            if (e is IPointerEvent pointer && pointer.pointerType == PointerType.mouse)
            {
                bool prevented = e.isDefaultPrevented;
                if (e is PointerDownEvent)
                {
                    m_PointerDownTarget = target;
                    if (!prevented)
                        SendCompatibilityMouseEvent<MouseDownEvent>(pointer);
                }
                else if (e is PointerMoveEvent)
                {
                    if (!prevented)
                        SendCompatibilityMouseEvent<MouseMoveEvent>(pointer);
                }
                else if (e is PointerUpEvent)
                {
                    if (!prevented)
                        SendCompatibilityMouseEvent<MouseUpEvent>(pointer);
                    var down = m_PointerDownTarget;
                    m_PointerDownTarget = null;
                    var clickTarget = down != null && down.panel == this ? down.FindCommonAncestor(target) : null;
                    if (clickTarget != null)
                    {
                        using (var click = ClickEvent.GetPooled(pointer))
                        {
                            click.target = clickTarget;
                            clickTarget.SendEvent(click);
                        }
                    }
                }
            }
        }

        VisualElement m_PointerDownTarget;

        void SendCompatibilityMouseEvent<T>(IPointerEvent pointer) where T : MouseEventBase<T>, new()
        {
            using (var mouse = MouseEventBase<T>.GetPooled(new Vector2(pointer.position.x, pointer.position.y), pointer.button, pointer.clickCount,
                       new Vector2(pointer.deltaPosition.x, pointer.deltaPosition.y), pointer.modifiers))
            {
                SendEvent(mouse);
            }
        }

        public VisualElement Pick(Vector2 point, List<VisualElement> picked)
        {
            picked?.Clear();
            return PickRecursive(m_Root, point, picked);
        }

        static VisualElement PickRecursive(VisualElement e, Vector2 worldPoint, List<VisualElement> picked)
        {
            if (e.resolvedStyle.display == DisplayStyle.None)
                return null;
            var local = e.WorldToLocalPoint(worldPoint);
            bool inside = e.ContainsPoint(local);
            if (!inside && e.resolvedStyle.overflow == Overflow.Hidden)
                return null;
            VisualElement found = null;
            var children = e.HierarchyChildren;
            for (int i = children.Count - 1; i >= 0 && found == null; i--)
                found = PickRecursive(children[i], worldPoint, picked);
            if (inside && e.pickingMode == PickingMode.Position && e.visible)
            {
                picked?.Add(e);
                found ??= e;
            }
            return found;
        }

        /// <summary>One UI tick: sends each newly attached element its first GeometryChangedEvent, updates the bindings, then repaints the elements that asked for it.</summary>
        internal void Update()
        {
            var elements = new List<VisualElement>(m_Elements);
            foreach (var e in elements)
            {
                if (!e.m_NeedsFirstGeometry || e.panel != this)
                    continue;
                e.m_NeedsFirstGeometry = false;
                // This tick sends each attached element a single GeometryChangedEvent, from a NaN
                // rectangle to its current layout; no layout pass runs here, whereas Unity sends
                // the event again whenever an element's computed size or position changes.
                using (var evt = GeometryChangedEvent.GetPooled(new Rect(0, 0, float.NaN, float.NaN), e.layout))
                {
                    evt.target = e;
                    e.SendEvent(evt);
                }
            }
            foreach (var e in elements)
            {
                if (e is IBindable bindable && bindable.binding != null && e.panel == this)
                {
                    try
                    {
                        bindable.binding.PreUpdate();
                        bindable.binding.Update();
                    }
                    catch (Exception ex)
                    {
                        Debug.LogException(ex);
                    }
                }
            }
            foreach (var e in elements)
            {
                if (!e.m_RepaintPending || e.panel != this)
                    continue;
                e.m_RepaintPending = false;
                var generate = e.generateVisualContent;
                if (generate == null)
                    continue;
                try
                {
                    generate(new MeshGenerationContext(e));
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                }
            }
        }

        public void Dispose()
        {
            if (disposed)
                return;
            disposed = true;
            m_Root.SetPanel(null);
            UIElementsHost.Unregister(this);
        }
    }

    /// <summary>
    /// The stand-in's entry points for a host: makes panels and runs the UI tick (scheduled items, first geometry events, repaints).
    /// The editor stand-in calls Tick() from its own tick.
    /// </summary>
    public static class UIElementsHost
    {
        static readonly List<Panel> s_Panels = new List<Panel>();
        static readonly System.Diagnostics.Stopwatch s_Clock = System.Diagnostics.Stopwatch.StartNew();

        public static IReadOnlyList<Panel> panels => s_Panels;

        /// <summary>Milliseconds since the stand-in started; the time the scheduler runs on.</summary>
        public static long timeMs => s_Clock.ElapsedMilliseconds;

        public static Panel CreatePanel(ContextType contextType, string name = null) => new Panel(contextType, name);

        internal static void Register(Panel panel)
        {
            if (!s_Panels.Contains(panel))
                s_Panels.Add(panel);
        }

        internal static void Unregister(Panel panel) => s_Panels.Remove(panel);

        /// <summary>Runs one UI tick at the clock's time.</summary>
        public static void Tick() => Tick(timeMs);

        /// <summary>Runs one UI tick at the given time (milliseconds): due scheduled items, then each panel's pending geometry events and repaints.</summary>
        public static void Tick(long nowMs)
        {
            Scheduler.Update(nowMs);
            foreach (var p in s_Panels.ToArray())
                p.Update();
        }

        /// <summary>Writes an element tree as indented text: type, name, classes, text and value of each element (what a window shows).</summary>
        public static string Describe(VisualElement root)
        {
            var sb = new StringBuilder();
            Describe(root, 0, sb);
            return sb.ToString();
        }

        static void Describe(VisualElement e, int depth, StringBuilder sb)
        {
            sb.Append(' ', depth * 2).Append(e.GetType().Name);
            if (!string.IsNullOrEmpty(e.name))
                sb.Append(" #").Append(e.name);
            foreach (var c in e.GetClasses())
                sb.Append(" .").Append(c);
            if (e.resolvedStyle.display == DisplayStyle.None)
                sb.Append(" [hidden]");
            if (!e.enabledSelf)
                sb.Append(" [disabled]");
            if (e is TextElement te && !string.IsNullOrEmpty(te.text))
                sb.Append(" \"").Append(te.text).Append('"');
            else if (e is IValueDescription vd && vd.valueDescription != null)
                sb.Append(" = ").Append(vd.valueDescription);
            sb.AppendLine();
            foreach (var c in e.HierarchyChildren)
                Describe(c, depth + 1, sb);
        }
    }

    /// <summary>Stand-in helper: lets a tree description print a field's label and value.</summary>
    internal interface IValueDescription
    {
        string valueDescription { get; }
    }

    public sealed class EventDispatcher
    {
        internal static readonly EventDispatcher instance = new EventDispatcher();

        EventDispatcher() { }

        /// <summary>Sends the event to its target: trickle-down through the ancestors, at the target, then bubble-up; then the default actions.</summary>
        internal static void Dispatch(EventBase evt, VisualElement sender)
        {
            // The event is dispatched on the spot with no queue, so events sent from inside a
            // handler nest within this dispatch; Unity's dispatcher queues events sent while
            // another is being dispatched and processes them after it.
            var target = evt.target as VisualElement ?? sender;
            evt.target ??= target;
            evt.dispatch = true;
            try
            {
                var path = new List<VisualElement>();
                for (var a = target.hierarchy.parent; a != null; a = a.hierarchy.parent)
                    path.Add(a);

                if (evt.tricklesDown)
                {
                    for (int i = path.Count - 1; i >= 0 && !evt.isPropagationStopped; i--)
                    {
                        evt.propagationPhase = PropagationPhase.TrickleDown;
                        evt.currentTarget = path[i];
                        path[i].HandleEvent(evt);
                    }
                }

                if (!evt.isPropagationStopped)
                {
                    evt.propagationPhase = PropagationPhase.AtTarget;
                    evt.currentTarget = target;
                    target.InvokeCallbacks(evt, TrickleDown.TrickleDown);
                    target.InvokeCallbacks(evt, TrickleDown.NoTrickleDown);
                    if (!evt.isPropagationStopped && !evt.isDefaultPrevented)
                    {
                        evt.propagationPhase = PropagationPhase.DefaultActionAtTarget;
                        target.CallHandleEventBubbleUp(evt);
                    }
                }

                if (evt.bubbles)
                {
                    for (int i = 0; i < path.Count && !evt.isPropagationStopped; i++)
                    {
                        evt.propagationPhase = PropagationPhase.BubbleUp;
                        evt.currentTarget = path[i];
                        path[i].InvokeCallbacks(evt, TrickleDown.NoTrickleDown);
                        if (!evt.isPropagationStopped && !evt.isDefaultPrevented)
                        {
                            evt.propagationPhase = PropagationPhase.DefaultAction;
                            path[i].CallHandleEventBubbleUp(evt);
                        }
                    }
                }
            }
            finally
            {
                evt.propagationPhase = PropagationPhase.None;
                evt.currentTarget = null;
                evt.dispatch = false;
            }
        }
    }

    public class FocusController
    {
        readonly IPanel m_Panel;

        public FocusController(IPanel panel) => m_Panel = panel;

        public Focusable focusedElement { get; private set; }

        internal void SetFocusedElement(Focusable f) => focusedElement = f;

        internal void Focus(Focusable f)
        {
            if (f is VisualElement ve && ve.delegatesFocus)
            {
                var inner = FindFirstFocusable(ve);
                if (inner != null)
                    f = inner;
            }
            if (f == null || !f.canGrabFocus || focusedElement == f)
                return;
            SwitchFocus(f);
        }

        internal void Blur(Focusable f)
        {
            if (focusedElement != f)
                return;
            SwitchFocus(null);
        }

        static Focusable FindFirstFocusable(VisualElement root)
        {
            foreach (var c in root.HierarchyChildren)
            {
                if (c.canGrabFocus && c.tabIndex >= 0)
                    return c;
                var inner = FindFirstFocusable(c);
                if (inner != null)
                    return inner;
            }
            return null;
        }

        void SwitchFocus(Focusable newFocus)
        {
            var old = focusedElement;
            if (old != null)
            {
                using (var e = FocusOutEvent.GetPooled(old, newFocus, FocusChangeDirection.unspecified, this))
                    old.SendEvent(e);
            }
            if (newFocus != null)
            {
                using (var e = FocusInEvent.GetPooled(newFocus, old, FocusChangeDirection.unspecified, this))
                    newFocus.SendEvent(e);
            }
            focusedElement = newFocus;
            if (old != null)
            {
                using (var e = BlurEvent.GetPooled(old, newFocus, FocusChangeDirection.unspecified, this))
                    old.SendEvent(e);
            }
            if (newFocus != null)
            {
                using (var e = FocusEvent.GetPooled(newFocus, old, FocusChangeDirection.unspecified, this))
                    newFocus.SendEvent(e);
            }
        }
    }

    public class FocusChangeDirection
    {
        public static FocusChangeDirection unspecified { get; } = new FocusChangeDirection(-1);
        public static FocusChangeDirection none { get; } = new FocusChangeDirection(0);

        readonly int m_Value;
        protected FocusChangeDirection(int value) => m_Value = value;
        public static implicit operator int(FocusChangeDirection fcd) => fcd?.m_Value ?? 0;
    }

    public static class PointerId
    {
        public static readonly int maxPointers = 32;
        public static readonly int invalidPointerId = -1;
        public static readonly int mousePointerId = 0;
        public static readonly int touchPointerIdBase = 1;
        public static readonly int touchPointerCount = 20;
        public static readonly int penPointerIdBase = touchPointerIdBase + touchPointerCount;
        public static readonly int penPointerCount = 2;
    }

    public static class PointerType
    {
        public static readonly string mouse = "mouse";
        public static readonly string touch = "touch";
        public static readonly string pen = "pen";
        public static readonly string unknown = "";
    }

    /// <summary>Which element has captured the mouse (and each pointer). One capture per pointer for the whole stand-in.</summary>
    public static class MouseCaptureController
    {
        static readonly Dictionary<int, IEventHandler> s_Captures = new Dictionary<int, IEventHandler>();

        internal static IEventHandler GetCapture(int pointerId) => s_Captures.TryGetValue(pointerId, out var h) ? h : null;

        internal static void Capture(IEventHandler handler, int pointerId)
        {
            var old = GetCapture(pointerId);
            if (old == handler)
                return;
            if (old != null)
                Release(old, pointerId);
            s_Captures[pointerId] = handler;
            if (pointerId == PointerId.mousePointerId)
            {
                using (var e = MouseCaptureEvent.GetPooled(handler, old))
                    handler.SendEvent(e);
            }
            using (var e = PointerCaptureEvent.GetPooled(handler, pointerId))
                handler.SendEvent(e);
        }

        internal static void Release(IEventHandler handler, int pointerId)
        {
            if (GetCapture(pointerId) != handler)
                return;
            s_Captures.Remove(pointerId);
            if (pointerId == PointerId.mousePointerId)
            {
                using (var e = MouseCaptureOutEvent.GetPooled(handler, null))
                    handler.SendEvent(e);
            }
            using (var e = PointerCaptureOutEvent.GetPooled(handler, pointerId))
                handler.SendEvent(e);
        }

        internal static void OnElementLeaving(VisualElement e)
        {
            foreach (var kv in new List<KeyValuePair<int, IEventHandler>>(s_Captures))
                if (kv.Value == e)
                    Release(e, kv.Key);
        }

        public static bool IsMouseCaptured() => GetCapture(PointerId.mousePointerId) != null;

        public static bool HasMouseCapture(this IEventHandler handler) => handler != null && GetCapture(PointerId.mousePointerId) == handler;

        public static void CaptureMouse(this IEventHandler handler)
        {
            if (handler != null)
                Capture(handler, PointerId.mousePointerId);
        }

        public static void ReleaseMouse(this IEventHandler handler)
        {
            if (handler != null)
                Release(handler, PointerId.mousePointerId);
        }

        public static void ReleaseMouse()
        {
            var h = GetCapture(PointerId.mousePointerId);
            if (h != null)
                Release(h, PointerId.mousePointerId);
        }
    }

    public static class PointerCaptureHelper
    {
        public static bool HasPointerCapture(this IEventHandler handler, int pointerId) =>
            handler != null && MouseCaptureController.GetCapture(pointerId) == handler;

        public static void CapturePointer(this IEventHandler handler, int pointerId)
        {
            if (handler != null)
                MouseCaptureController.Capture(handler, pointerId);
        }

        public static void ReleasePointer(this IEventHandler handler, int pointerId)
        {
            if (handler != null)
                MouseCaptureController.Release(handler, pointerId);
        }

        public static IEventHandler GetCapturingElement(this IPanel panel, int pointerId)
        {
            var h = MouseCaptureController.GetCapture(pointerId);
            if (h is VisualElement ve && ve.panel != panel)
                return null;
            return h;
        }

        public static void ReleasePointer(this IPanel panel, int pointerId)
        {
            var h = GetCapturingElement(panel, pointerId);
            if (h != null)
                MouseCaptureController.Release(h, pointerId);
        }
    }

    /// <summary>Builds and shows contextual menus: sends a ContextualMenuPopulateEvent and keeps the resulting menu as the last one shown.</summary>
    public class ContextualMenuManager
    {
        /// <summary>The menu shown last (a host or test picks its items with DropdownMenu.MenuItems() and DropdownMenuAction.Execute()).</summary>
        public DropdownMenu lastMenu { get; private set; }
        public VisualElement lastTarget { get; private set; }

        public void DisplayMenuIfEventMatches(EventBase evt, IEventHandler eventHandler)
        {
            if (evt is MouseUpEvent mu && mu.button == (int)MouseButton.RightMouse)
                DisplayMenu(evt, eventHandler);
            else if (evt is PointerUpEvent pu && pu.button == (int)MouseButton.RightMouse)
                DisplayMenu(evt, eventHandler);
        }

        public void DisplayMenu(EventBase triggerEvent, IEventHandler target)
        {
            var menu = new DropdownMenu();
            using (var evt = ContextualMenuPopulateEvent.GetPooled(triggerEvent, menu, target, this))
            {
                evt.target = target;
                target?.SendEvent(evt);
            }
            menu.PrepareForDisplay(triggerEvent);
            if (menu.MenuItems().Count > 0)
                DoDisplayMenu(menu, triggerEvent, target);
        }

        internal void DoDisplayMenu(DropdownMenu menu, EventBase triggerEvent, IEventHandler target)
        {
            // No menu is opened: the menu and target are only kept and announced through
            // ContextualMenuShown; in Unity ContextualMenuManager is abstract and a concrete
            // manager's DoDisplayMenu opens the menu.
            lastMenu = menu;
            lastTarget = target as VisualElement;
            ContextualMenuShown?.Invoke(menu, lastTarget);
        }

        /// <summary>Raised when a menu is shown (a host may print or pick from it).</summary>
        public static event Action<DropdownMenu, VisualElement> ContextualMenuShown;
    }
}
