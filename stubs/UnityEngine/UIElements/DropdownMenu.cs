// Stand-in for Unity's UIElements DropdownMenu (items, actions with status callbacks, separators). Nothing is drawn: a host or test reads
// MenuItems() and picks an item with Choose(path) or DropdownMenuAction.Execute().
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public abstract class DropdownMenuItem { }

    public class DropdownMenuSeparator : DropdownMenuItem
    {
        public string subMenuPath { get; }

        public DropdownMenuSeparator(string subMenuPath) => this.subMenuPath = subMenuPath;
    }

    public class DropdownMenuEventInfo
    {
        public EventModifiers modifiers { get; }
        public Vector2 mousePosition { get; }
        public Vector2 localMousePosition { get; }
        public char character { get; }
        public KeyCode keyCode { get; }

        public DropdownMenuEventInfo(EventBase e)
        {
            if (e is IMouseEvent mouseEvent)
            {
                mousePosition = mouseEvent.mousePosition;
                localMousePosition = mouseEvent.localMousePosition;
                modifiers = mouseEvent.modifiers;
            }
            else if (e is IPointerEvent pointerEvent)
            {
                mousePosition = pointerEvent.position;
                localMousePosition = pointerEvent.localPosition;
                modifiers = pointerEvent.modifiers;
            }
            else if (e is IKeyboardEvent keyboardEvent)
            {
                character = keyboardEvent.character;
                keyCode = keyboardEvent.keyCode;
                modifiers = keyboardEvent.modifiers;
            }
        }
    }

    public class DropdownMenuAction : DropdownMenuItem
    {
        [Flags]
        public enum Status
        {
            None = 0,
            Normal = 1,
            Disabled = 2,
            Checked = 4,
            Hidden = 8
        }

        readonly Action<DropdownMenuAction> actionCallback;
        readonly Func<DropdownMenuAction, Status> actionStatusCallback;

        public string name { get; }
        public string tooltip { get; set; }
        public Texture2D icon { get; }
        public Status status { get; private set; }
        public DropdownMenuEventInfo eventInfo { get; private set; }
        public object userData { get; private set; }

        public static Status AlwaysEnabled(DropdownMenuAction a) => Status.Normal;
        public static Status AlwaysDisabled(DropdownMenuAction a) => Status.Disabled;

        public DropdownMenuAction(string actionName, Action<DropdownMenuAction> actionCallback, Func<DropdownMenuAction, Status> actionStatusCallback, object userData = null)
            : this(actionName, actionCallback, actionStatusCallback, userData, null) { }

        public DropdownMenuAction(string actionName, Action<DropdownMenuAction> actionCallback, Func<DropdownMenuAction, Status> actionStatusCallback, object userData, Texture2D icon)
        {
            name = actionName;
            this.actionCallback = actionCallback;
            this.actionStatusCallback = actionStatusCallback;
            this.userData = userData;
            this.icon = icon;
            status = Status.Normal;
        }

        public void UpdateActionStatus(DropdownMenuEventInfo eventInfo)
        {
            this.eventInfo = eventInfo;
            status = actionStatusCallback?.Invoke(this) ?? Status.Hidden;
        }

        /// <summary>Runs the action if its status allows it (normal or checked, not disabled or hidden).</summary>
        public void Execute()
        {
            // Unity's Execute calls the callback without looking at the status; here the status is
            // first re-evaluated from the stored event info and gates the call.
            UpdateActionStatus(eventInfo);
            if ((status & (Status.Normal | Status.Checked)) != 0 && (status & (Status.Disabled | Status.Hidden)) == 0)
                actionCallback?.Invoke(this);
        }

        public override string ToString() => $"{name} [{status}]";
    }

    public class DropdownMenu
    {
        readonly List<DropdownMenuItem> m_MenuItems = new List<DropdownMenuItem>();
        DropdownMenuEventInfo m_EventInfo;

        internal EventBase eventInfoSource
        {
            set => m_EventInfo = value == null ? null : new DropdownMenuEventInfo(value);
        }

        public List<DropdownMenuItem> MenuItems() => m_MenuItems;

        public void AppendAction(string actionName, Action<DropdownMenuAction> action, Func<DropdownMenuAction, DropdownMenuAction.Status> actionStatusCallback, object userData = null)
        {
            m_MenuItems.Add(new DropdownMenuAction(actionName, action, actionStatusCallback, userData));
        }

        public void AppendAction(string actionName, Action<DropdownMenuAction> action, DropdownMenuAction.Status status = DropdownMenuAction.Status.Normal)
        {
            AppendAction(actionName, action, StatusCallback(status));
        }

        public void InsertAction(int atIndex, string actionName, Action<DropdownMenuAction> action, Func<DropdownMenuAction, DropdownMenuAction.Status> actionStatusCallback, object userData = null)
        {
            m_MenuItems.Insert(atIndex, new DropdownMenuAction(actionName, action, actionStatusCallback, userData));
        }

        public void InsertAction(int atIndex, string actionName, Action<DropdownMenuAction> action, DropdownMenuAction.Status status = DropdownMenuAction.Status.Normal)
        {
            InsertAction(atIndex, actionName, action, StatusCallback(status));
        }

        static Func<DropdownMenuAction, DropdownMenuAction.Status> StatusCallback(DropdownMenuAction.Status status) => status switch
        {
            DropdownMenuAction.Status.Normal => DropdownMenuAction.AlwaysEnabled,
            DropdownMenuAction.Status.Disabled => DropdownMenuAction.AlwaysDisabled,
            _ => _ => status
        };

        public void AppendSeparator(string subMenuPath = null)
        {
            if (m_MenuItems.Count > 0 && !(m_MenuItems[m_MenuItems.Count - 1] is DropdownMenuSeparator))
                m_MenuItems.Add(new DropdownMenuSeparator(subMenuPath ?? string.Empty));
        }

        public void InsertSeparator(string subMenuPath, int atIndex)
        {
            if (atIndex > 0 && atIndex <= m_MenuItems.Count && !(m_MenuItems[atIndex - 1] is DropdownMenuSeparator))
                m_MenuItems.Insert(atIndex, new DropdownMenuSeparator(subMenuPath ?? string.Empty));
        }

        public void RemoveItemAt(int index) => m_MenuItems.RemoveAt(index);

        public void ClearItems() => m_MenuItems.Clear();

        public void PrepareForDisplay(EventBase e)
        {
            m_EventInfo = e != null ? new DropdownMenuEventInfo(e) : m_EventInfo;
            if (m_MenuItems.Count == 0)
                return;
            foreach (var item in m_MenuItems)
                if (item is DropdownMenuAction action)
                    action.UpdateActionStatus(m_EventInfo);
            // Drop a trailing separator.
            if (m_MenuItems[m_MenuItems.Count - 1] is DropdownMenuSeparator)
                m_MenuItems.RemoveAt(m_MenuItems.Count - 1);
        }

        /// <summary>Stand-in helper: finds the action with this name (its full path, e.g. "Create/Node") and executes it. Returns false if there is none or it is disabled.</summary>
        public bool Choose(string actionPath)
        {
            foreach (var item in m_MenuItems)
            {
                if (item is DropdownMenuAction action && action.name == actionPath)
                {
                    action.UpdateActionStatus(m_EventInfo);
                    if ((action.status & (DropdownMenuAction.Status.Disabled | DropdownMenuAction.Status.Hidden)) != 0)
                        return false;
                    action.Execute();
                    return true;
                }
            }
            return false;
        }
    }
}
