// Stand-in for Unity's UIElements manipulators (IManipulator, Manipulator, MouseManipulator with activators, PointerManipulator,
// Clickable, ContextualMenuManipulator, KeyboardNavigationManipulator) and VisualElementExtensions (manipulators, coordinates).
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public interface IManipulator
    {
        VisualElement target { get; set; }
    }

    public abstract class Manipulator : IManipulator
    {
        VisualElement m_Target;

        protected abstract void RegisterCallbacksOnTarget();
        protected abstract void UnregisterCallbacksFromTarget();

        public VisualElement target
        {
            get => m_Target;
            set
            {
                if (m_Target != null)
                    UnregisterCallbacksFromTarget();
                m_Target = value;
                if (m_Target != null)
                    RegisterCallbacksOnTarget();
            }
        }
    }

    public struct ManipulatorActivationFilter : IEquatable<ManipulatorActivationFilter>
    {
        public MouseButton button { get; set; }
        public EventModifiers modifiers { get; set; }
        public int clickCount { get; set; }

        public bool Matches(IMouseEvent e)
        {
            if (e == null)
                return false;
            bool minClick = clickCount == 0 || e.clickCount >= clickCount;
            return button == (MouseButton)e.button && HasModifiers(e.modifiers) && minClick;
        }

        public bool Matches(IPointerEvent e)
        {
            if (e == null)
                return false;
            bool minClick = clickCount == 0 || e.clickCount >= clickCount;
            return button == (MouseButton)e.button && HasModifiers(e.modifiers) && minClick;
        }

        bool HasModifiers(EventModifiers m)
        {
            // The filter's modifiers must all be held; the action key stands for Control (or Command on macOS).
            var wanted = modifiers;
            if (((wanted & EventModifiers.Alt) != 0) != ((m & EventModifiers.Alt) != 0))
                return false;
            if (((wanted & EventModifiers.Shift) != 0) != ((m & EventModifiers.Shift) != 0))
                return false;
            if (((wanted & EventModifiers.Control) != 0) != ((m & EventModifiers.Control) != 0))
                return false;
            if (((wanted & EventModifiers.Command) != 0) != ((m & EventModifiers.Command) != 0))
                return false;
            return true;
        }

        public bool Equals(ManipulatorActivationFilter other) => button == other.button && modifiers == other.modifiers && clickCount == other.clickCount;
        public override bool Equals(object obj) => obj is ManipulatorActivationFilter other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(button, modifiers, clickCount);
        public static bool operator ==(ManipulatorActivationFilter a, ManipulatorActivationFilter b) => a.Equals(b);
        public static bool operator !=(ManipulatorActivationFilter a, ManipulatorActivationFilter b) => !a.Equals(b);
    }

    public abstract class MouseManipulator : Manipulator
    {
        ManipulatorActivationFilter m_CurrentActivator;

        public List<ManipulatorActivationFilter> activators { get; private set; }

        protected MouseManipulator()
        {
            activators = new List<ManipulatorActivationFilter>();
        }

        protected bool CanStartManipulation(IMouseEvent e)
        {
            foreach (var activator in activators)
            {
                if (activator.Matches(e))
                {
                    m_CurrentActivator = activator;
                    return true;
                }
            }
            return false;
        }

        protected bool CanStopManipulation(IMouseEvent e)
        {
            if (e == null)
                return false;
            return (MouseButton)e.button == m_CurrentActivator.button;
        }
    }

    public abstract class PointerManipulator : MouseManipulator
    {
        int m_CurrentPointerId;

        protected bool CanStartManipulation(IPointerEvent e)
        {
            foreach (var activator in activators)
            {
                if (activator.Matches(e))
                {
                    m_CurrentPointerId = e.pointerId;
                    return true;
                }
            }
            return false;
        }

        protected bool CanStopManipulation(IPointerEvent e) => e != null && e.pointerId == m_CurrentPointerId;
    }

    /// <summary>Raises clicked when the target is pressed and released (mouse or pointer), or on NavigationSubmit.</summary>
    public class Clickable : PointerManipulator
    {
        readonly long m_Delay;
        readonly long m_Interval;
        bool m_Active;

        public event Action<EventBase> clickedWithEventInfo;
        public event Action clicked;

        public Vector2 lastMousePosition { get; private set; }

        protected bool active
        {
            get => m_Active;
            set
            {
                if (m_Active == value)
                    return;
                m_Active = value;
                target?.EnableInClassList("unity-button--pressed", value);
            }
        }

        /// <summary>
        /// The delay and interval are stored but never read, so holding the press never repeats the
        /// click; in Unity a Clickable built with a positive delay and interval raises clicked
        /// again and again while the press is held.
        /// </summary>
        public Clickable(Action handler, long delay, long interval) : this(handler)
        {
            m_Delay = delay;
            m_Interval = interval;
        }

        public Clickable(Action<EventBase> handler)
        {
            clickedWithEventInfo = handler;
            activators.Add(new ManipulatorActivationFilter { button = MouseButton.LeftMouse });
        }

        public Clickable(Action handler)
        {
            clicked = handler;
            activators.Add(new ManipulatorActivationFilter { button = MouseButton.LeftMouse });
        }

        protected override void RegisterCallbacksOnTarget()
        {
            target.RegisterCallback<MouseDownEvent>(OnMouseDown);
            target.RegisterCallback<MouseUpEvent>(OnMouseUp);
            target.RegisterCallback<PointerDownEvent>(OnPointerDown);
            target.RegisterCallback<PointerUpEvent>(OnPointerUp);
            target.RegisterCallback<NavigationSubmitEvent>(OnNavigationSubmit);
            target.RegisterCallback<MouseCaptureOutEvent>(OnCaptureOut);
        }

        protected override void UnregisterCallbacksFromTarget()
        {
            target.UnregisterCallback<MouseDownEvent>(OnMouseDown);
            target.UnregisterCallback<MouseUpEvent>(OnMouseUp);
            target.UnregisterCallback<PointerDownEvent>(OnPointerDown);
            target.UnregisterCallback<PointerUpEvent>(OnPointerUp);
            target.UnregisterCallback<NavigationSubmitEvent>(OnNavigationSubmit);
            target.UnregisterCallback<MouseCaptureOutEvent>(OnCaptureOut);
            active = false;
        }

        void Press(Vector2 position)
        {
            lastMousePosition = position;
            active = true;
            target.CaptureMouse();
        }

        void Release(EventBase evt, Vector2 position)
        {
            if (!active)
                return;
            active = false;
            lastMousePosition = position;
            target.ReleaseMouse();
            // Released over the target (an element with no layout set has no box to test: the release counts).
            var size = target.layout.size;
            if (size.x <= 0 || size.y <= 0 || target.ContainsPoint(target.WorldToLocalPoint(position)))
                Invoke(evt);
        }

        protected void OnMouseDown(MouseDownEvent evt)
        {
            if (CanStartManipulation(evt))
            {
                Press(evt.mousePosition);
                evt.StopPropagation();
            }
        }

        protected void OnMouseUp(MouseUpEvent evt)
        {
            if (CanStopManipulation(evt))
            {
                Release(evt, evt.mousePosition);
                evt.StopPropagation();
            }
        }

        void OnPointerDown(PointerDownEvent evt)
        {
            if (CanStartManipulation((IPointerEvent)evt))
            {
                Press(evt.position);
                evt.StopPropagation();
            }
        }

        void OnPointerUp(PointerUpEvent evt)
        {
            if (CanStopManipulation((IPointerEvent)evt))
            {
                Release(evt, evt.position);
                evt.StopPropagation();
            }
        }

        void OnNavigationSubmit(NavigationSubmitEvent evt)
        {
            Invoke(evt);
            evt.StopPropagation();
        }

        void OnCaptureOut(MouseCaptureOutEvent evt) => active = false;

        protected void Invoke(EventBase evt)
        {
            clicked?.Invoke();
            clickedWithEventInfo?.Invoke(evt);
        }

        /// <summary>Raises the click as if the target had been pressed and released.</summary>
        public void SimulateSingleClick(EventBase evt = null) => Invoke(evt);
    }

    /// <summary>Shows a contextual menu (built by the given handler) on a right click or on the ContextClick event.</summary>
    public class ContextualMenuManipulator : PointerManipulator
    {
        readonly Action<ContextualMenuPopulateEvent> m_MenuBuilder;

        public ContextualMenuManipulator(Action<ContextualMenuPopulateEvent> menuBuilder)
        {
            m_MenuBuilder = menuBuilder;
            activators.Add(new ManipulatorActivationFilter { button = MouseButton.RightMouse });
            if (ModifierKeys.IsMac)
                activators.Add(new ManipulatorActivationFilter { button = MouseButton.LeftMouse, modifiers = EventModifiers.Control });
        }

        protected override void RegisterCallbacksOnTarget()
        {
            // Only MouseUp opens the menu here, on every platform; Unity's manipulator listens to
            // MouseDown instead on macOS.
            target.RegisterCallback<MouseUpEvent>(OnMouseUpDownEvent);
            target.RegisterCallback<KeyUpEvent>(OnKeyUpEvent);
            target.RegisterCallback<ContextualMenuPopulateEvent>(OnContextualMenuEvent);
        }

        protected override void UnregisterCallbacksFromTarget()
        {
            target.UnregisterCallback<MouseUpEvent>(OnMouseUpDownEvent);
            target.UnregisterCallback<KeyUpEvent>(OnKeyUpEvent);
            target.UnregisterCallback<ContextualMenuPopulateEvent>(OnContextualMenuEvent);
        }

        void OnMouseUpDownEvent(IMouseEvent evt)
        {
            if (CanStartManipulation(evt) && target.panel?.contextualMenuManager != null)
            {
                var e = (EventBase)evt;
                target.panel.contextualMenuManager.DisplayMenu(e, target);
                e.StopPropagation();
            }
        }

        void OnKeyUpEvent(KeyUpEvent evt)
        {
            if (evt.keyCode == KeyCode.Menu && target.panel?.contextualMenuManager != null)
            {
                target.panel.contextualMenuManager.DisplayMenu(evt, target);
                evt.StopPropagation();
            }
        }

        void OnContextualMenuEvent(ContextualMenuPopulateEvent evt)
        {
            m_MenuBuilder?.Invoke(evt);
        }
    }

    public enum KeyboardNavigationOperation
    {
        None, SelectAll, Cancel, Submit, Previous, Next, PageUp, PageDown, Begin, End
    }

    public class KeyboardNavigationManipulator : Manipulator
    {
        readonly Action<KeyboardNavigationOperation, EventBase> m_Action;

        public KeyboardNavigationManipulator(Action<KeyboardNavigationOperation, EventBase> action) => m_Action = action;

        protected override void RegisterCallbacksOnTarget() => target.RegisterCallback<KeyDownEvent>(OnKeyDown);
        protected override void UnregisterCallbacksFromTarget() => target.UnregisterCallback<KeyDownEvent>(OnKeyDown);

        void OnKeyDown(KeyDownEvent evt)
        {
            var op = evt.keyCode switch
            {
                KeyCode.A when evt.actionKey => KeyboardNavigationOperation.SelectAll,
                KeyCode.Escape => KeyboardNavigationOperation.Cancel,
                KeyCode.Return or KeyCode.KeypadEnter => KeyboardNavigationOperation.Submit,
                KeyCode.UpArrow => KeyboardNavigationOperation.Previous,
                KeyCode.DownArrow => KeyboardNavigationOperation.Next,
                KeyCode.Home => KeyboardNavigationOperation.Begin,
                KeyCode.End => KeyboardNavigationOperation.End,
                KeyCode.PageUp => KeyboardNavigationOperation.PageUp,
                KeyCode.PageDown => KeyboardNavigationOperation.PageDown,
                _ => KeyboardNavigationOperation.None
            };
            if (op != KeyboardNavigationOperation.None)
                m_Action?.Invoke(op, evt);
        }
    }

    public static class VisualElementExtensions
    {
        public static void AddManipulator(this VisualElement ele, IManipulator manipulator)
        {
            if (manipulator != null)
                manipulator.target = ele;
        }

        public static void RemoveManipulator(this VisualElement ele, IManipulator manipulator)
        {
            if (manipulator != null)
                manipulator.target = null;
        }

        public static void StretchToParentSize(this VisualElement elem)
        {
            if (elem == null)
                throw new ArgumentNullException(nameof(elem));
            var s = elem.style;
            // Unity only sets these style values and lets its layout pass size the element and
            // follow later parent resizes; this stub also copies the parent's current width and
            // height into layout once, right away.
            s.position = Position.Absolute;
            s.left = 0f;
            s.top = 0f;
            s.right = 0f;
            s.bottom = 0f;
            var p = elem.hierarchy.parent;
            if (p != null)
                elem.layout = new Rect(0, 0, p.layout.width, p.layout.height);
        }

        public static Vector2 WorldToLocal(this VisualElement ele, Vector2 p)
        {
            if (ele == null)
                throw new ArgumentNullException(nameof(ele));
            return ele.WorldToLocalPoint(p);
        }

        public static Vector2 LocalToWorld(this VisualElement ele, Vector2 p)
        {
            if (ele == null)
                throw new ArgumentNullException(nameof(ele));
            return ele.LocalToWorldPoint(p);
        }

        public static Rect WorldToLocal(this VisualElement ele, Rect r)
        {
            if (ele == null)
                throw new ArgumentNullException(nameof(ele));
            var a = ele.WorldToLocalPoint(r.min);
            var b = ele.WorldToLocalPoint(r.max);
            return Rect.MinMaxRect(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Max(a.x, b.x), Math.Max(a.y, b.y));
        }

        public static Rect LocalToWorld(this VisualElement ele, Rect r)
        {
            if (ele == null)
                throw new ArgumentNullException(nameof(ele));
            var a = ele.LocalToWorldPoint(r.min);
            var b = ele.LocalToWorldPoint(r.max);
            return Rect.MinMaxRect(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Max(a.x, b.x), Math.Max(a.y, b.y));
        }

        public static Vector2 ChangeCoordinatesTo(this VisualElement src, VisualElement dest, Vector2 point) =>
            dest.WorldToLocal(src.LocalToWorld(point));

        public static Rect ChangeCoordinatesTo(this VisualElement src, VisualElement dest, Rect rect) =>
            dest.WorldToLocal(src.LocalToWorld(rect));
    }
}
