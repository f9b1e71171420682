// Stand-in for Unity's UnityEditor.EditorWindow: windows are kept in a list of open windows; each
// has a rootVisualElement (its screen), a title, a position; the Unity messages (Awake, OnEnable,
// CreateGUI, OnFocus, OnLostFocus, OnSelectionChange, OnHierarchyChange, OnProjectChange, OnDisable,
// OnDestroy) are called by name at the moments Unity calls them.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEditor.StandIn;
using UnityEngine;
using UnityEngine.UIElements;

namespace UnityEditor
{
    public enum ShowMode
    {
        NormalWindow,
        PopupMenu,
        Utility,
        NoShadow,
        MainWindow,
        AuxWindow,
        Tooltip,
        ModalUtility,
    }

    public class EditorWindow : ScriptableObject
    {
        static readonly List<EditorWindow> s_OpenWindows = new List<EditorWindow>();
        static EditorWindow s_FocusedWindow;

        /// <summary>The open windows, oldest first (the host prints them).</summary>
        internal static IReadOnlyList<EditorWindow> OpenWindows => s_OpenWindows;

        public static event Action windowFocusChanged;

        VisualElement m_Root;
        bool m_Shown;
        bool m_GuiCreated;
        Rect m_Position = new Rect(0, 0, 640, 480);
        GUIContent m_TitleContent;

        public EditorWindow()
        {
        }

        /// <summary>How the window was last shown.</summary>
        public ShowMode showMode { get; private set; }

        public VisualElement rootVisualElement
        {
            get
            {
                if (m_Root == null)
                {
                    m_Root = EngineBridge.CreatePanelRoot(GetType().Name);
                    EngineBridge.SetOwner(m_Root, this);
                    m_Root.name = "rootVisualContainer";
                    m_Root.style.flexGrow = 1f;
                }
                return m_Root;
            }
        }

        public GUIContent titleContent
        {
            get => m_TitleContent ?? (m_TitleContent = new GUIContent(GetType().Name));
            set => m_TitleContent = value;
        }

        public Rect position
        {
            get => m_Position;
            set
            {
                m_Position = value;
                if (m_Root != null) EngineBridge.SetLayout(m_Root, new Rect(0, 0, value.width, value.height));
            }
        }

        public Vector2 minSize { get; set; } = new Vector2(100, 100);

        public Vector2 maxSize { get; set; } = new Vector2(4000, 4000);

        public bool wantsMouseMove { get; set; }

        public bool wantsMouseEnterLeaveWindow { get; set; }

        public bool autoRepaintOnSceneChange { get; set; }

        /// <summary>
        /// True for every normal window, where Unity's docked tells whether the window sits in a
        /// dock area.
        /// </summary>
        public bool docked => showMode == ShowMode.NormalWindow;

        public bool hasFocus => s_FocusedWindow == this;

        public bool hasUnsavedChanges { get; set; }

        public string saveChangesMessage { get; set; }

        /// <summary>Repaint requests since the window opened (nothing is drawn).</summary>
        public int repaintCount { get; private set; }

        public static EditorWindow focusedWindow => s_FocusedWindow;

        /// <summary>
        /// Gives the focused window; Unity gives the window under the mouse.
        /// </summary>
        public static EditorWindow mouseOverWindow => s_FocusedWindow;

        // ---- finding and creating -----------------------------------------------------------

        public static T GetWindow<T>() where T : EditorWindow => GetWindow<T>(false, null, true);

        public static T GetWindow<T>(bool utility) where T : EditorWindow => GetWindow<T>(utility, null, true);

        public static T GetWindow<T>(bool utility, string title) where T : EditorWindow => GetWindow<T>(utility, title, true);

        public static T GetWindow<T>(string title) where T : EditorWindow => GetWindow<T>(false, title, true);

        public static T GetWindow<T>(string title, bool focus) where T : EditorWindow => GetWindow<T>(false, title, focus);

        /// <summary>
        /// The dock hints are ignored in these overloads; Unity tries to dock the new window next
        /// to a window of those types.
        /// </summary>
        public static T GetWindow<T>(params Type[] desiredDockNextTo) where T : EditorWindow => GetWindow<T>(false, null, true);

        public static T GetWindow<T>(string title, params Type[] desiredDockNextTo) where T : EditorWindow => GetWindow<T>(false, title, true);

        public static T GetWindow<T>(string title, bool focus, params Type[] desiredDockNextTo) where T : EditorWindow => GetWindow<T>(false, title, focus);

        public static T GetWindow<T>(bool utility, string title, bool focus) where T : EditorWindow =>
            (T)GetWindow(typeof(T), utility, title, focus);

        public static EditorWindow GetWindow(Type windowType) => GetWindow(windowType, false, null, true);

        public static EditorWindow GetWindow(Type windowType, bool utility) => GetWindow(windowType, utility, null, true);

        public static EditorWindow GetWindow(Type windowType, bool utility, string title) => GetWindow(windowType, utility, title, true);

        public static EditorWindow GetWindow(Type windowType, bool utility, string title, bool focus)
        {
            var window = s_OpenWindows.FirstOrDefault(w => w != null && windowType.IsInstanceOfType(w));
            if (window == null)
            {
                window = (EditorWindow)CreateInstance(windowType);
                if (title != null) window.titleContent = new GUIContent(title);
                if (utility) window.ShowUtility();
                else window.Show();
            }
            else if (title != null)
            {
                window.titleContent = new GUIContent(title);
            }
            if (focus) window.Focus();
            return window;
        }

        public static T GetWindowWithRect<T>(Rect rect) where T : EditorWindow => GetWindowWithRect<T>(rect, false, null, true);

        public static T GetWindowWithRect<T>(Rect rect, bool utility) where T : EditorWindow => GetWindowWithRect<T>(rect, utility, null, true);

        public static T GetWindowWithRect<T>(Rect rect, bool utility, string title) where T : EditorWindow => GetWindowWithRect<T>(rect, utility, title, true);

        public static T GetWindowWithRect<T>(Rect rect, bool utility, string title, bool focus) where T : EditorWindow
        {
            var window = (T)GetWindow(typeof(T), utility, title, focus);
            window.minSize = window.maxSize = rect.size;
            window.position = rect;
            return window;
        }

        public static bool HasOpenInstances<T>() where T : EditorWindow => s_OpenWindows.Any(w => w is T);

        public static void FocusWindowIfItsOpen<T>() where T : EditorWindow =>
            s_OpenWindows.FirstOrDefault(w => w is T)?.Focus();

        // ---- showing, focusing, closing -----------------------------------------------------

        public void Show() => Show(false);

        public void Show(bool immediateDisplay) => Open(ShowMode.NormalWindow);

        public void ShowUtility() => Open(ShowMode.Utility);

        public void ShowPopup() => Open(ShowMode.PopupMenu);

        public void ShowAuxWindow() => Open(ShowMode.AuxWindow);

        public void ShowModalUtility() => Open(ShowMode.ModalUtility);

        public void ShowTab() => Open(ShowMode.NormalWindow);

        public void ShowAsDropDown(Rect buttonRect, Vector2 windowSize)
        {
            position = new Rect(buttonRect.x, buttonRect.yMax, windowSize.x, windowSize.y);
            Open(ShowMode.PopupMenu);
            Focus();
        }

        void Open(ShowMode mode)
        {
            showMode = mode;
            if (m_Shown) return;
            m_Shown = true;
            s_OpenWindows.Add(this);
            position = m_Position;
            if (!m_GuiCreated)
            {
                m_GuiCreated = true;
                Messages.Send(this, "CreateGUI");
            }
            if (mode == ShowMode.NormalWindow || mode == ShowMode.Utility || mode == ShowMode.ModalUtility) Focus();
        }

        public void Focus()
        {
            if (!m_Shown) Show();
            if (s_FocusedWindow == this) return;
            var previous = s_FocusedWindow;
            s_FocusedWindow = this;
            if (previous != null) Messages.Send(previous, "OnLostFocus");
            Messages.Send(this, "OnFocus");
            windowFocusChanged?.Invoke();
            // Unity closes an aux or drop-down window when it loses focus.
            if (previous != null && (previous.showMode == ShowMode.AuxWindow || previous.showMode == ShowMode.PopupMenu) && previous.m_Shown)
                previous.Close();
        }

        /// <summary>
        /// Only counts the request; Unity schedules a redraw of the window.
        /// </summary>
        public void Repaint() => repaintCount++;

        public void Close()
        {
            if (m_Shown)
            {
                m_Shown = false;
                s_OpenWindows.Remove(this);
                if (s_FocusedWindow == this)
                {
                    Messages.Send(this, "OnLostFocus");
                    s_FocusedWindow = s_OpenWindows.LastOrDefault();
                    if (s_FocusedWindow != null) Messages.Send(s_FocusedWindow, "OnFocus");
                    windowFocusChanged?.Invoke();
                }
                Messages.Send(this, "OnBecameInvisible");
            }
            if (m_Root != null) EngineBridge.ReleasePanelRoot(m_Root);
            DestroyImmediate(this);
        }

        /// <summary>
        /// Delivers nothing and returns false, where Unity sends the event to the window and
        /// returns whether it was used.
        /// </summary>
        public bool SendEvent(Event e) => false;

        public void ShowNotification(GUIContent notification) => lastNotification = notification;

        /// <summary>
        /// The notification is only remembered: nothing is drawn and fadeoutWait is ignored, unlike
        /// Unity, which shows it over the window and fades it out.
        /// </summary>
        public void ShowNotification(GUIContent notification, double fadeoutWait) => lastNotification = notification;

        public void RemoveNotification() => lastNotification = null;

        /// <summary>The notification shown last (null when removed).</summary>
        public GUIContent lastNotification { get; private set; }

        public virtual void SaveChanges() => hasUnsavedChanges = false;

        public virtual void DiscardChanges() => hasUnsavedChanges = false;

        // ---- notifications from the editor --------------------------------------------------

        internal static void SendToAll(string message)
        {
            foreach (var window in s_OpenWindows.ToList())
                Messages.Send(window, message);
        }
    }

    /// <summary>A window shown as a pop-up next to a control.</summary>
    public class PopupWindow : EditorWindow
    {
    }

    /// <summary>A window that adds items to its tab's context menu.</summary>
    public interface IHasCustomMenu
    {
        void AddItemsToMenu(GenericMenu menu);
    }
}
