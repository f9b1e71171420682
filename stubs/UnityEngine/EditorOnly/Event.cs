// Stand-in for Unity's UnityEngine.Event (the IMGUI event): a plain record of one input or command event; Event.current is the one being handled.
namespace UnityEngine
{
    public sealed class Event
    {
        public Event() { }

        public Event(Event other)
        {
            if (other == null)
                return;
            type = other.type;
            mousePosition = other.mousePosition;
            delta = other.delta;
            button = other.button;
            clickCount = other.clickCount;
            modifiers = other.modifiers;
            keyCode = other.keyCode;
            character = other.character;
            commandName = other.commandName;
            pressure = other.pressure;
            pointerType = other.pointerType;
        }

        /// <summary>The event being handled now; the host sets it while it dispatches an IMGUI event.</summary>
        public static Event current { get; set; }

        /// <summary>
        /// In Unity, rawType keeps the original type after Use(). Here it simply mirrors type, so
        /// it also becomes Used.
        /// </summary>
        public EventType rawType => type;
        public EventType type { get; set; }
        public Vector2 mousePosition { get; set; }
        public Vector2 delta { get; set; }
        public int button { get; set; }
        public int clickCount { get; set; }
        public EventModifiers modifiers { get; set; }
        public KeyCode keyCode { get; set; }
        public char character { get; set; }
        public string commandName { get; set; }
        public float pressure { get; set; }
        public PointerType pointerType { get; set; }

        public bool shift
        {
            get => (modifiers & EventModifiers.Shift) != 0;
            set => modifiers = value ? modifiers | EventModifiers.Shift : modifiers & ~EventModifiers.Shift;
        }

        public bool control
        {
            get => (modifiers & EventModifiers.Control) != 0;
            set => modifiers = value ? modifiers | EventModifiers.Control : modifiers & ~EventModifiers.Control;
        }

        public bool alt
        {
            get => (modifiers & EventModifiers.Alt) != 0;
            set => modifiers = value ? modifiers | EventModifiers.Alt : modifiers & ~EventModifiers.Alt;
        }

        public bool command
        {
            get => (modifiers & EventModifiers.Command) != 0;
            set => modifiers = value ? modifiers | EventModifiers.Command : modifiers & ~EventModifiers.Command;
        }

        public bool capsLock => (modifiers & EventModifiers.CapsLock) != 0;
        public bool numeric => (modifiers & EventModifiers.Numeric) != 0;
        public bool functionKey => (modifiers & EventModifiers.FunctionKey) != 0;
        public bool isKey => type == EventType.KeyDown || type == EventType.KeyUp;
        /// <summary>
        /// Unity's isMouse also counts ContextClick, MouseEnterWindow and MouseLeaveWindow; this
        /// stub does not.
        /// </summary>
        public bool isMouse => type == EventType.MouseDown || type == EventType.MouseUp || type == EventType.MouseMove || type == EventType.MouseDrag;
        public bool isScrollWheel => type == EventType.ScrollWheel;

        /// <summary>Marks the event as handled: its type becomes Used.</summary>
        public void Use() => type = EventType.Used;

        public static Event KeyboardEvent(string key)
        {
            var e = new Event { type = EventType.KeyDown };
            // Unity also reads the modifier prefixes &, ^, % and # and single-character keys. This
            // stub only matches a KeyCode name and ignores any modifiers.
            if (!string.IsNullOrEmpty(key) && System.Enum.TryParse<KeyCode>(key, true, out var code))
                e.keyCode = code;
            return e;
        }

        public override string ToString() => $"Event:{type} {keyCode} {modifiers}";
    }

    public enum EventType
    {
        MouseDown = 0,
        MouseUp = 1,
        MouseMove = 2,
        MouseDrag = 3,
        KeyDown = 4,
        KeyUp = 5,
        ScrollWheel = 6,
        Repaint = 7,
        Layout = 8,
        DragUpdated = 9,
        DragPerform = 10,
        DragExited = 15,
        Ignore = 11,
        Used = 12,
        ValidateCommand = 13,
        ExecuteCommand = 14,
        ContextClick = 16,
        MouseEnterWindow = 20,
        MouseLeaveWindow = 21,
        TouchDown = 30,
        TouchUp = 31,
        TouchMove = 32,
        TouchEnter = 33,
        TouchLeave = 34,
        TouchStationary = 35
    }

    [System.Flags]
    public enum EventModifiers
    {
        None = 0,
        Shift = 1,
        Control = 2,
        Alt = 4,
        Command = 8,
        Numeric = 16,
        CapsLock = 32,
        FunctionKey = 64
    }

    public enum PointerType
    {
        Mouse,
        Touch,
        Pen
    }

    /// <summary>The names of the editor's standard commands (ValidateCommand/ExecuteCommand events).</summary>
    public static class EventCommandNames
    {
        public const string Cut = "Cut";
        public const string Copy = "Copy";
        public const string Paste = "Paste";
        public const string SelectAll = "SelectAll";
        public const string DeselectAll = "DeselectAll";
        public const string InvertSelection = "InvertSelection";
        public const string Duplicate = "Duplicate";
        public const string Rename = "Rename";
        public const string Delete = "Delete";
        public const string SoftDelete = "SoftDelete";
        public const string Find = "Find";
        public const string FrameSelected = "FrameSelected";
        public const string FrameSelectedWithLock = "FrameSelectedWithLock";
        public const string UndoRedoPerformed = "UndoRedoPerformed";
        public const string OnLostFocus = "OnLostFocus";
        public const string NewKeyboardFocus = "NewKeyboardFocus";
        public const string ModifierKeysChanged = "ModifierKeysChanged";
    }
}
