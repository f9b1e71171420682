// Stand-in for Unity's UIElements event types (panel, geometry, change, focus, mouse, pointer, keyboard, wheel, drag-and-drop, capture,
// tooltip, contextual menu, custom style, command and navigation events) with the members their handlers read.
using System;

namespace UnityEngine.UIElements
{
    // ---------------------------------------------------------------- panel

    public interface IPanelChangedEvent { }

    public abstract class PanelChangedEventBase<T> : EventBase<T>, IPanelChangedEvent where T : PanelChangedEventBase<T>, new()
    {
        public IPanel originPanel { get; private set; }
        public IPanel destinationPanel { get; private set; }

        protected override void Init()
        {
            base.Init();
            originPanel = null;
            destinationPanel = null;
        }

        public static T GetPooled(IPanel originPanel, IPanel destinationPanel)
        {
            var e = GetPooled();
            e.originPanel = originPanel;
            e.destinationPanel = destinationPanel;
            return e;
        }
    }

    public class AttachToPanelEvent : PanelChangedEventBase<AttachToPanelEvent> { }
    public class DetachFromPanelEvent : PanelChangedEventBase<DetachFromPanelEvent> { }

    public class GeometryChangedEvent : EventBase<GeometryChangedEvent>
    {
        public Rect oldRect { get; private set; }
        public Rect newRect { get; private set; }
        /// <summary>
        /// Nothing in this stub sets layoutPass to anything but 0, while Unity fills it in during
        /// its layout passes.
        /// </summary>
        public int layoutPass { get; private set; }

        public static GeometryChangedEvent GetPooled(Rect oldRect, Rect newRect)
        {
            var e = GetPooled();
            e.oldRect = oldRect;
            e.newRect = newRect;
            return e;
        }

        protected override void Init()
        {
            base.Init();
            oldRect = Rect.zero;
            newRect = Rect.zero;
            layoutPass = 0;
        }
    }

    public class CustomStyleResolvedEvent : EventBase<CustomStyleResolvedEvent>
    {
        public ICustomStyle customStyle => (target as VisualElement)?.customStyle;
    }

    // ---------------------------------------------------------------- change

    public interface IChangeEvent { }

    public class ChangeEvent<T> : EventBase<ChangeEvent<T>>, IChangeEvent
    {
        public T previousValue { get; protected set; }
        public T newValue { get; protected set; }

        protected override void Init()
        {
            base.Init();
            bubbles = true;
            tricklesDown = true;
            previousValue = default;
            newValue = default;
        }

        public static ChangeEvent<T> GetPooled(T previousValue, T newValue)
        {
            var e = GetPooled();
            e.previousValue = previousValue;
            e.newValue = newValue;
            return e;
        }
    }

    public class InputEvent : EventBase<InputEvent>
    {
        public string previousData { get; protected set; }
        public string newData { get; protected set; }

        protected override void Init()
        {
            base.Init();
            bubbles = true;
            tricklesDown = true;
            previousData = null;
            newData = null;
        }

        public static InputEvent GetPooled(string previousData, string newData)
        {
            var e = GetPooled();
            e.previousData = previousData;
            e.newData = newData;
            return e;
        }
    }

    // ---------------------------------------------------------------- focus

    public interface IFocusEvent
    {
        Focusable relatedTarget { get; }
        FocusChangeDirection direction { get; }
    }

    public abstract class FocusEventBase<T> : EventBase<T>, IFocusEvent where T : FocusEventBase<T>, new()
    {
        public Focusable relatedTarget { get; private set; }
        public FocusChangeDirection direction { get; private set; }
        protected FocusController focusController { get; private set; }

        protected override void Init()
        {
            base.Init();
            tricklesDown = true;
            relatedTarget = null;
            direction = FocusChangeDirection.unspecified;
            focusController = null;
        }

        /// <summary>
        /// The bIsFocusDelegated argument is ignored in this stub, whereas Unity stores it on the
        /// pooled event.
        /// </summary>
        public static T GetPooled(IEventHandler target, Focusable relatedTarget, FocusChangeDirection direction, FocusController focusController, bool bIsFocusDelegated = false)
        {
            var e = GetPooled();
            e.target = target;
            e.relatedTarget = relatedTarget;
            e.direction = direction;
            e.focusController = focusController;
            return e;
        }
    }

    public class FocusOutEvent : FocusEventBase<FocusOutEvent>
    {
        protected override void Init()
        {
            base.Init();
            bubbles = true;
        }
    }

    public class BlurEvent : FocusEventBase<BlurEvent> { }

    public class FocusInEvent : FocusEventBase<FocusInEvent>
    {
        protected override void Init()
        {
            base.Init();
            bubbles = true;
        }
    }

    public class FocusEvent : FocusEventBase<FocusEvent> { }

    // ---------------------------------------------------------------- mouse

    public enum MouseButton
    {
        LeftMouse = 0,
        RightMouse = 1,
        MiddleMouse = 2
    }

    public interface IMouseEvent
    {
        EventModifiers modifiers { get; }
        Vector2 mousePosition { get; }
        Vector2 localMousePosition { get; }
        Vector2 mouseDelta { get; }
        int clickCount { get; }
        int button { get; }
        int pressedButtons { get; }
        bool shiftKey { get; }
        bool ctrlKey { get; }
        bool commandKey { get; }
        bool altKey { get; }
        bool actionKey { get; }
    }

    internal static class ModifierKeys
    {
        internal static bool IsMac => OperatingSystem.IsMacOS();
    }

    public abstract class MouseEventBase<T> : EventBase<T>, IMouseEvent where T : MouseEventBase<T>, new()
    {
        public EventModifiers modifiers { get; protected set; }
        public Vector2 mousePosition { get; protected set; }
        public Vector2 localMousePosition { get; internal set; }
        public Vector2 mouseDelta { get; protected set; }
        public int clickCount { get; protected set; }
        public int button { get; protected set; }
        public int pressedButtons { get; protected set; }
        public bool shiftKey => (modifiers & EventModifiers.Shift) != 0;
        public bool ctrlKey => (modifiers & EventModifiers.Control) != 0;
        public bool commandKey => (modifiers & EventModifiers.Command) != 0;
        public bool altKey => (modifiers & EventModifiers.Alt) != 0;
        public bool actionKey => ModifierKeys.IsMac ? commandKey : ctrlKey;

        protected override void Init()
        {
            base.Init();
            bubbles = true;
            tricklesDown = true;
            modifiers = EventModifiers.None;
            mousePosition = Vector2.zero;
            localMousePosition = Vector2.zero;
            mouseDelta = Vector2.zero;
            clickCount = 0;
            button = 0;
            pressedButtons = 0;
        }

        public override IEventHandler currentTarget
        {
            get => base.currentTarget;
            internal set => base.currentTarget = value;
        }

        internal override void OnCurrentTargetChanged()
        {
            if (base.currentTarget is VisualElement ve)
                localMousePosition = ve.WorldToLocalPoint(mousePosition);
            else
                localMousePosition = mousePosition;
        }

        /// <summary>
        /// pressedButtons is left at 0 here, while Unity fills it from the pointer-device state it
        /// tracks.
        /// </summary>
        public static T GetPooled(Event systemEvent)
        {
            var e = GetPooled();
            e.imguiEvent = systemEvent;
            if (systemEvent != null)
            {
                e.modifiers = systemEvent.modifiers;
                e.mousePosition = systemEvent.mousePosition;
                e.localMousePosition = systemEvent.mousePosition;
                e.mouseDelta = systemEvent.delta;
                e.button = systemEvent.button;
                e.clickCount = systemEvent.clickCount;
                e.originalMousePosition = systemEvent.mousePosition;
            }
            return e;
        }

        /// <summary>A mouse event at a position (panel space), for hosts and tests that send input.</summary>
        public static T GetPooled(Vector2 position, int button, int clickCount, Vector2 delta, EventModifiers modifiers = EventModifiers.None)
        {
            var e = GetPooled();
            e.mousePosition = position;
            e.localMousePosition = position;
            e.originalMousePosition = position;
            e.button = button;
            e.clickCount = clickCount;
            e.mouseDelta = delta;
            e.modifiers = modifiers;
            e.pressedButtons = button >= 0 ? 1 << button : 0;
            return e;
        }

        public static T GetPooled(IMouseEvent triggerEvent)
        {
            var e = GetPooled();
            if (triggerEvent != null)
            {
                e.modifiers = triggerEvent.modifiers;
                e.mousePosition = triggerEvent.mousePosition;
                e.localMousePosition = triggerEvent.mousePosition;
                e.mouseDelta = triggerEvent.mouseDelta;
                e.button = triggerEvent.button;
                e.pressedButtons = triggerEvent.pressedButtons;
                e.clickCount = triggerEvent.clickCount;
                e.originalMousePosition = triggerEvent.mousePosition;
            }
            return e;
        }

        internal void SetFrom(IMouseEvent source)
        {
            if (source == null)
                return;
            modifiers = source.modifiers;
            mousePosition = source.mousePosition;
            localMousePosition = source.mousePosition;
            mouseDelta = source.mouseDelta;
            button = source.button;
            pressedButtons = source.pressedButtons;
            clickCount = source.clickCount;
            originalMousePosition = source.mousePosition;
        }
    }

    public class MouseDownEvent : MouseEventBase<MouseDownEvent> { }
    public class MouseUpEvent : MouseEventBase<MouseUpEvent> { }
    public class MouseMoveEvent : MouseEventBase<MouseMoveEvent> { }
    public class ContextClickEvent : MouseEventBase<ContextClickEvent> { }

    public class MouseEnterEvent : MouseEventBase<MouseEnterEvent>
    {
        protected override void Init()
        {
            base.Init();
            bubbles = false;
        }
    }

    public class MouseLeaveEvent : MouseEventBase<MouseLeaveEvent>
    {
        protected override void Init()
        {
            base.Init();
            bubbles = false;
        }
    }

    public class MouseEnterWindowEvent : MouseEventBase<MouseEnterWindowEvent> { }
    public class MouseLeaveWindowEvent : MouseEventBase<MouseLeaveWindowEvent> { }
    public class MouseOverEvent : MouseEventBase<MouseOverEvent> { }
    public class MouseOutEvent : MouseEventBase<MouseOutEvent> { }

    public class WheelEvent : MouseEventBase<WheelEvent>
    {
        public Vector3 delta { get; private set; }

        protected override void Init()
        {
            base.Init();
            delta = Vector3.zero;
        }

        public new static WheelEvent GetPooled(Event systemEvent)
        {
            var e = MouseEventBase<WheelEvent>.GetPooled(systemEvent);
            if (systemEvent != null)
                e.delta = systemEvent.delta;
            return e;
        }

        public static WheelEvent GetPooled(Vector3 delta, Vector2 mousePosition, EventModifiers modifiers = EventModifiers.None)
        {
            var e = GetPooled(mousePosition, -1, 0, Vector2.zero, modifiers);
            e.delta = delta;
            return e;
        }
    }

    public interface IDragAndDropEvent { }

    public abstract class DragAndDropEventBase<T> : MouseEventBase<T>, IDragAndDropEvent where T : DragAndDropEventBase<T>, new() { }

    public class DragEnterEvent : DragAndDropEventBase<DragEnterEvent>
    {
        protected override void Init()
        {
            base.Init();
            bubbles = false;
        }
    }

    public class DragLeaveEvent : DragAndDropEventBase<DragLeaveEvent>
    {
        protected override void Init()
        {
            base.Init();
            bubbles = false;
        }
    }

    public class DragUpdatedEvent : DragAndDropEventBase<DragUpdatedEvent> { }
    public class DragPerformEvent : DragAndDropEventBase<DragPerformEvent> { }
    public class DragExitedEvent : DragAndDropEventBase<DragExitedEvent> { }

    public class TooltipEvent : EventBase<TooltipEvent>
    {
        public string tooltip { get; set; }
        public Rect rect { get; set; }

        protected override void Init()
        {
            base.Init();
            bubbles = true;
            tricklesDown = true;
            rect = default;
            tooltip = string.Empty;
        }

        public static TooltipEvent GetPooled(IEventHandler target, Vector2 mousePosition)
        {
            var e = GetPooled();
            e.target = target;
            e.originalMousePosition = mousePosition;
            return e;
        }
    }

    public class ContextualMenuPopulateEvent : MouseEventBase<ContextualMenuPopulateEvent>
    {
        ContextualMenuManager m_Manager;
        EventBase m_TriggerEvent;

        public DropdownMenu menu { get; private set; }
        public EventBase triggerEvent => m_TriggerEvent;

        protected override void Init()
        {
            base.Init();
            menu = null;
            m_Manager = null;
            m_TriggerEvent = null;
        }

        public static ContextualMenuPopulateEvent GetPooled(EventBase triggerEvent, DropdownMenu menu, IEventHandler target, ContextualMenuManager menuManager)
        {
            var e = GetPooled(triggerEvent as IMouseEvent);
            e.m_TriggerEvent = triggerEvent;
            e.menu = menu;
            e.target = target;
            e.m_Manager = menuManager;
            if (menu != null)
                menu.eventInfoSource = e;
            return e;
        }

        internal ContextualMenuManager manager => m_Manager;
    }

    // ---------------------------------------------------------------- mouse capture

    public interface IMouseCaptureEvent { }
    public interface IPointerCaptureEvent { }

    public abstract class PointerCaptureEventBase<T> : EventBase<T>, IPointerCaptureEvent where T : PointerCaptureEventBase<T>, new()
    {
        public IEventHandler relatedTarget { get; private set; }
        public int pointerId { get; private set; }

        protected override void Init()
        {
            base.Init();
            tricklesDown = true;
            bubbles = true;
            relatedTarget = null;
            pointerId = PointerId.invalidPointerId;
        }

        public static T GetPooled(IEventHandler target, IEventHandler relatedTarget, int pointerId)
        {
            var e = GetPooled();
            e.target = target;
            e.relatedTarget = relatedTarget;
            e.pointerId = pointerId;
            return e;
        }

        internal static T GetPooled(IEventHandler target, int pointerId) => GetPooled(target, null, pointerId);
    }

    public class PointerCaptureEvent : PointerCaptureEventBase<PointerCaptureEvent> { }
    public class PointerCaptureOutEvent : PointerCaptureEventBase<PointerCaptureOutEvent> { }

    public abstract class MouseCaptureEventBase<T> : PointerCaptureEventBase<T>, IMouseCaptureEvent where T : MouseCaptureEventBase<T>, new()
    {
        public new IEventHandler relatedTarget => base.relatedTarget;

        public static T GetPooled(IEventHandler target, IEventHandler relatedTarget) => GetPooled(target, relatedTarget, PointerId.mousePointerId);
    }

    public class MouseCaptureEvent : MouseCaptureEventBase<MouseCaptureEvent> { }
    public class MouseCaptureOutEvent : MouseCaptureEventBase<MouseCaptureOutEvent> { }

    // ---------------------------------------------------------------- pointer

    public interface IPointerEvent
    {
        int pointerId { get; }
        string pointerType { get; }
        bool isPrimary { get; }
        int button { get; }
        int pressedButtons { get; }
        Vector3 position { get; }
        Vector3 localPosition { get; }
        Vector3 deltaPosition { get; }
        float deltaTime { get; }
        int clickCount { get; }
        float pressure { get; }
        EventModifiers modifiers { get; }
        bool shiftKey { get; }
        bool ctrlKey { get; }
        bool commandKey { get; }
        bool altKey { get; }
        bool actionKey { get; }
    }

    public abstract class PointerEventBase<T> : EventBase<T>, IPointerEvent where T : PointerEventBase<T>, new()
    {
        public int pointerId { get; protected set; }
        public string pointerType { get; protected set; }
        public bool isPrimary { get; protected set; }
        public int button { get; protected set; }
        public int pressedButtons { get; protected set; }
        public Vector3 position { get; protected set; }
        public Vector3 localPosition { get; protected set; }
        public Vector3 deltaPosition { get; protected set; }
        public float deltaTime { get; protected set; }
        public int clickCount { get; protected set; }
        public float pressure { get; protected set; }
        public EventModifiers modifiers { get; protected set; }
        public bool shiftKey => (modifiers & EventModifiers.Shift) != 0;
        public bool ctrlKey => (modifiers & EventModifiers.Control) != 0;
        public bool commandKey => (modifiers & EventModifiers.Command) != 0;
        public bool altKey => (modifiers & EventModifiers.Alt) != 0;
        public bool actionKey => ModifierKeys.IsMac ? commandKey : ctrlKey;

        protected override void Init()
        {
            base.Init();
            bubbles = true;
            tricklesDown = true;
            pointerId = PointerId.mousePointerId;
            pointerType = PointerType.mouse;
            isPrimary = true;
            button = -1;
            pressedButtons = 0;
            position = Vector3.zero;
            localPosition = Vector3.zero;
            deltaPosition = Vector3.zero;
            deltaTime = 0;
            clickCount = 0;
            pressure = 0;
            modifiers = EventModifiers.None;
        }

        internal override void OnCurrentTargetChanged()
        {
            if (currentTarget is VisualElement ve)
            {
                var l = ve.WorldToLocalPoint(new Vector2(position.x, position.y));
                localPosition = new Vector3(l.x, l.y, 0);
            }
            else
            {
                localPosition = position;
            }
        }

        public static T GetPooled(Event systemEvent)
        {
            var e = GetPooled();
            e.imguiEvent = systemEvent;
            if (systemEvent != null)
            {
                e.pointerType = systemEvent.pointerType == UnityEngine.PointerType.Touch ? PointerType.touch :
                    systemEvent.pointerType == UnityEngine.PointerType.Pen ? PointerType.pen : PointerType.mouse;
                e.pointerId = e.pointerType == PointerType.mouse ? PointerId.mousePointerId :
                    e.pointerType == PointerType.touch ? PointerId.touchPointerIdBase : PointerId.penPointerIdBase;
                e.button = systemEvent.button;
                // pressedButtons comes from the event type and button alone here, for example 1 <<
                // 2 = 4 for a middle-button down and 0 for any MouseUp, rather than from Unity's
                // tracked device state.
                e.pressedButtons = systemEvent.type == EventType.MouseUp ? 0 : 1 << systemEvent.button;
                e.position = systemEvent.mousePosition;
                e.localPosition = systemEvent.mousePosition;
                e.deltaPosition = systemEvent.delta;
                e.clickCount = systemEvent.clickCount;
                e.modifiers = systemEvent.modifiers;
                e.pressure = systemEvent.pressure;
                e.originalMousePosition = systemEvent.mousePosition;
            }
            return e;
        }

        /// <summary>A mouse pointer event at a position (panel space), for hosts and tests that send input.</summary>
        public static T GetPooled(Vector2 position, int button, int clickCount = 1, EventModifiers modifiers = EventModifiers.None)
        {
            var e = GetPooled();
            e.position = position;
            e.localPosition = position;
            e.originalMousePosition = position;
            e.button = button;
            e.pressedButtons = button >= 0 ? 1 << button : 0;
            e.clickCount = clickCount;
            e.modifiers = modifiers;
            return e;
        }

        public static T GetPooled(IPointerEvent triggerEvent)
        {
            var e = GetPooled();
            if (triggerEvent != null)
            {
                e.pointerId = triggerEvent.pointerId;
                e.pointerType = triggerEvent.pointerType;
                e.isPrimary = triggerEvent.isPrimary;
                e.button = triggerEvent.button;
                e.pressedButtons = triggerEvent.pressedButtons;
                e.position = triggerEvent.position;
                e.localPosition = triggerEvent.position;
                e.deltaPosition = triggerEvent.deltaPosition;
                e.deltaTime = triggerEvent.deltaTime;
                e.clickCount = triggerEvent.clickCount;
                e.pressure = triggerEvent.pressure;
                e.modifiers = triggerEvent.modifiers;
                e.originalMousePosition = triggerEvent.position;
            }
            return e;
        }
    }

    public sealed class PointerDownEvent : PointerEventBase<PointerDownEvent> { }
    public sealed class PointerMoveEvent : PointerEventBase<PointerMoveEvent> { }
    public sealed class PointerUpEvent : PointerEventBase<PointerUpEvent> { }
    public sealed class PointerCancelEvent : PointerEventBase<PointerCancelEvent> { }
    /// <summary>
    /// PointerEnterEvent and PointerLeaveEvent inherit bubbles = true from the base here, unlike
    /// Unity, where these two events do not bubble.
    /// </summary>
    public sealed class PointerEnterEvent : PointerEventBase<PointerEnterEvent> { }
    public sealed class PointerLeaveEvent : PointerEventBase<PointerLeaveEvent> { }
    public sealed class PointerOverEvent : PointerEventBase<PointerOverEvent> { }
    public sealed class PointerOutEvent : PointerEventBase<PointerOutEvent> { }
    public sealed class ClickEvent : PointerEventBase<ClickEvent> { }

    // ---------------------------------------------------------------- keyboard

    public interface IKeyboardEvent
    {
        EventModifiers modifiers { get; }
        char character { get; }
        KeyCode keyCode { get; }
        bool shiftKey { get; }
        bool ctrlKey { get; }
        bool commandKey { get; }
        bool altKey { get; }
        bool actionKey { get; }
    }

    public abstract class KeyboardEventBase<T> : EventBase<T>, IKeyboardEvent where T : KeyboardEventBase<T>, new()
    {
        public EventModifiers modifiers { get; protected set; }
        public char character { get; protected set; }
        public KeyCode keyCode { get; protected set; }
        public bool shiftKey => (modifiers & EventModifiers.Shift) != 0;
        public bool ctrlKey => (modifiers & EventModifiers.Control) != 0;
        public bool commandKey => (modifiers & EventModifiers.Command) != 0;
        public bool altKey => (modifiers & EventModifiers.Alt) != 0;
        public bool actionKey => ModifierKeys.IsMac ? commandKey : ctrlKey;

        protected override void Init()
        {
            base.Init();
            bubbles = true;
            tricklesDown = true;
            modifiers = EventModifiers.None;
            character = '\0';
            keyCode = KeyCode.None;
        }

        public static T GetPooled(char c, KeyCode keyCode, EventModifiers modifiers)
        {
            var e = GetPooled();
            e.character = c;
            e.keyCode = keyCode;
            e.modifiers = modifiers;
            return e;
        }

        public static T GetPooled(Event systemEvent)
        {
            var e = GetPooled();
            e.imguiEvent = systemEvent;
            if (systemEvent != null)
            {
                e.modifiers = systemEvent.modifiers;
                e.character = systemEvent.character;
                e.keyCode = systemEvent.keyCode;
            }
            return e;
        }
    }

    public class KeyDownEvent : KeyboardEventBase<KeyDownEvent> { }
    public class KeyUpEvent : KeyboardEventBase<KeyUpEvent> { }

    // ---------------------------------------------------------------- commands

    public interface ICommandEvent
    {
        string commandName { get; }
    }

    public abstract class CommandEventBase<T> : EventBase<T>, ICommandEvent where T : CommandEventBase<T>, new()
    {
        string m_CommandName;

        public string commandName
        {
            get => m_CommandName ?? imguiEvent?.commandName;
            protected set => m_CommandName = value;
        }

        protected override void Init()
        {
            base.Init();
            bubbles = true;
            tricklesDown = true;
            m_CommandName = null;
        }

        public static T GetPooled(Event systemEvent)
        {
            var e = GetPooled();
            e.imguiEvent = systemEvent;
            return e;
        }

        public static T GetPooled(string commandName)
        {
            var e = GetPooled();
            e.commandName = commandName;
            return e;
        }
    }

    public class ValidateCommandEvent : CommandEventBase<ValidateCommandEvent> { }
    public class ExecuteCommandEvent : CommandEventBase<ExecuteCommandEvent> { }

    // ---------------------------------------------------------------- navigation

    public enum NavigationDeviceType
    {
        Unknown = 0,
        Keyboard = 1,
        NonKeyboard = 2
    }

    public interface INavigationEvent
    {
        EventModifiers modifiers { get; }
        bool shiftKey { get; }
        bool ctrlKey { get; }
        bool commandKey { get; }
        bool altKey { get; }
        bool actionKey { get; }
    }

    public abstract class NavigationEventBase<T> : EventBase<T>, INavigationEvent where T : NavigationEventBase<T>, new()
    {
        public EventModifiers modifiers { get; protected set; }
        public bool shiftKey => (modifiers & EventModifiers.Shift) != 0;
        public bool ctrlKey => (modifiers & EventModifiers.Control) != 0;
        public bool commandKey => (modifiers & EventModifiers.Command) != 0;
        public bool altKey => (modifiers & EventModifiers.Alt) != 0;
        public bool actionKey => ModifierKeys.IsMac ? commandKey : ctrlKey;

        protected override void Init()
        {
            base.Init();
            bubbles = true;
            tricklesDown = true;
            modifiers = EventModifiers.None;
        }

        public static T GetPooled(EventModifiers modifiers = EventModifiers.None)
        {
            var e = GetPooled();
            e.modifiers = modifiers;
            return e;
        }
    }

    public class NavigationSubmitEvent : NavigationEventBase<NavigationSubmitEvent> { }
    public class NavigationCancelEvent : NavigationEventBase<NavigationCancelEvent> { }

    public class NavigationMoveEvent : NavigationEventBase<NavigationMoveEvent>
    {
        public enum Direction { None, Left, Up, Right, Down, Next, Previous }

        public Direction direction { get; private set; }
        public Vector2 move { get; private set; }

        public static NavigationMoveEvent GetPooled(Direction direction, EventModifiers modifiers = EventModifiers.None)
        {
            var e = GetPooled(modifiers);
            e.direction = direction;
            e.move = direction switch
            {
                Direction.Left => new Vector2(-1, 0),
                Direction.Right => new Vector2(1, 0),
                Direction.Up => new Vector2(0, 1),
                Direction.Down => new Vector2(0, -1),
                _ => Vector2.zero
            };
            return e;
        }
    }

    public class IMGUIEvent : EventBase<IMGUIEvent>
    {
        public static IMGUIEvent GetPooled(Event systemEvent)
        {
            var e = GetPooled();
            e.imguiEvent = systemEvent;
            return e;
        }

        protected override void Init()
        {
            base.Init();
            bubbles = true;
            tricklesDown = true;
        }
    }

    /// <summary>Marks which event types a handler method is interested in (kept for the callers; every handler gets every event).</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class EventInterestAttribute : Attribute
    {
        internal Type[] eventTypes;

        public EventInterestAttribute(params Type[] eventTypes) => this.eventTypes = eventTypes;

        public EventInterestAttribute(EventInterestOptions interests) { }
    }

    public enum EventInterestOptions
    {
        Inherit = 0,
        AllEventTypes = -1
    }
}
