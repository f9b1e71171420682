/*
 * Keeps an ordered list of menu entries and uses them two ways: it appends them to the target's
 * contextual menu, and it runs them from ValidateCommand/ExecuteCommand events or from
 * ExecuteItemByKey. While the mouse is over the target its position is tracked, so command-run
 * actions receive the mouse position. Otherwise they receive the centre of the target's world
 * bounds. Lookups return the first matching entry in insertion order.
 */
using System;
using System.Collections.Generic;
using Controls;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;

namespace Reflection
{
    internal class ContextMenuManager : ShortcutContextManipulator
    {
        public class MenuEntry
        {
            public string          Label;
            public string          CommandName;
            public string          MenuKey;
            /// <summary>
            /// When true, the entry is refused for commands while any element holds mouse pointer
            /// capture in the target's panel.
            /// </summary>
            public bool            RequiresNoCapture;
            public bool            IsSeparator;
            public Action<Vector2> OnExecute;
            public Func<bool>      IsEnabledCheck;
            public DropdownMenuAction.Status EnabledStatus  = DropdownMenuAction.Status.Normal;
            public DropdownMenuAction.Status DisabledStatus = DropdownMenuAction.Status.Disabled;

            /// <summary>
            /// An entry with no check counts as available.
            /// </summary>
            public bool IsAvailable()
            {
                return IsEnabledCheck?.Invoke() ?? true;
            }

            /// <summary>
            /// A non-separator with no label is skipped. A separator passes its Label as the
            /// submenu path.
            /// </summary>
            public void AppendTo(DropdownMenu menu)
            {
                if (IsSeparator == false)
                {
                    if (string.IsNullOrEmpty(Label))
                        return;

                    // Unavailable entries still appear, with DisabledStatus instead of
                    // EnabledStatus.
                    menu.AppendAction(Label, OnMouseUpAction, IsAvailable() ? EnabledStatus : DisabledStatus);
                }
                else
                    menu.AppendSeparator(Label);
            }

            void OnMouseUpAction(DropdownMenuAction evt)
            {
                OnExecute?.Invoke(evt.eventInfo.mousePosition);
            }
        }

        public void AddPopulateListener(Action<ContextualMenuPopulateEvent> value)
        {
            m_ContextualMenuBuilder += value;
        }

        public void RemovePopulateListener(Action<ContextualMenuPopulateEvent> value)
        {
            m_ContextualMenuBuilder -= value;
        }

        Vector2 GetActionMenuPosition()
        {
            if (m_TrackMousePosition)
                return m_MousePosition;
                
            return target.worldBound.center;
        }
        
        readonly ContextualMenuManipulator m_ContextualMenuManipulator;
        readonly List<MenuEntry>           m_ContextualMenuActions = new List<MenuEntry>();
        Action<ContextualMenuPopulateEvent> m_ContextualMenuBuilder;

        /// <summary>
        /// True between MouseOver and MouseOut; it decides whether GetActionMenuPosition uses the
        /// stored mouse position.
        /// </summary>
        bool              m_TrackMousePosition;
        Vector2           m_MousePosition;
        /// <summary>
        /// When set, the populate event is stopped after this menu's entries and listeners have
        /// run, so ancestors add nothing more.
        /// </summary>
        public bool       StopEventPropagation = false;
        
        public ContextMenuManager()
        {
            m_ContextualMenuManipulator = new ContextualMenuManipulator(OnContextualMenuPopulateEvent);
        }

        /// <summary>
        /// The base registrations run first; the contextual menu manipulator is added and removed
        /// together with this one.
        /// </summary>
        protected override void RegisterCallbacksOnTarget()
        {
            base.RegisterCallbacksOnTarget();
            target.AddManipulator(m_ContextualMenuManipulator);

            target.RegisterCallback<MouseOverEvent>(OnMouseOverEvent);
            target.RegisterCallback<MouseOutEvent>(OnMouseOutEvent);
            // Registered in TrickleDown, so moves over child elements also update the position.
            target.RegisterCallback<MouseMoveEvent>(OnMouseMoveEvent, TrickleDown.TrickleDown);

            target.RegisterCallback<ValidateCommandEvent>(OnValidateCommandEvent);
            target.RegisterCallback<ExecuteCommandEvent>(OnExecuteCommandEvent);
        }

        protected override void UnregisterCallbacksFromTarget()
        {
            base.UnregisterCallbacksFromTarget();
            target.RemoveManipulator(m_ContextualMenuManipulator);

            target.UnregisterCallback<MouseOverEvent>(OnMouseOverEvent);
            target.UnregisterCallback<MouseOutEvent>(OnMouseOutEvent);
            target.UnregisterCallback<MouseMoveEvent>(OnMouseMoveEvent, TrickleDown.TrickleDown);

            target.UnregisterCallback<ValidateCommandEvent>(OnValidateCommandEvent);
            target.UnregisterCallback<ExecuteCommandEvent>(OnExecuteCommandEvent);
        }

        void OnMouseOverEvent(MouseOverEvent evt)
        {
            m_TrackMousePosition = true;
            m_MousePosition      = evt.mousePosition;
        }

        void OnMouseOutEvent(MouseOutEvent evt)
        {
            m_TrackMousePosition = false;
        }

        void OnMouseMoveEvent(MouseMoveEvent evt)
        {
            m_MousePosition = evt.mousePosition;
        }
        
        /// <summary>
        /// Adds a separator only if earlier handlers already filled the menu. Its own entries come
        /// next, and builder listeners run last, so their items follow.
        /// </summary>
        void OnContextualMenuPopulateEvent(ContextualMenuPopulateEvent evt)
        {
            var menu = evt.menu;

            if (menu.MenuItems().Count > 0)
            {
                menu.AppendSeparator();
            }
            
            foreach (var actionEntry in m_ContextualMenuActions)
            {
                if (actionEntry == null)
                    continue;

                actionEntry.AppendTo(menu);
            }
            
            m_ContextualMenuBuilder?.Invoke(evt);

            if (StopEventPropagation)
            {
                evt.StopPropagation();
            }
        }

        /// <summary>
        /// An entry is runnable only if it exists, is available, and either needs no capture check
        /// or no element holds mouse capture.
        /// </summary>
        bool EvalutateShowEntry(MenuEntry entry)
        {
            if (entry == null)
                return false;
            
            if (entry.IsAvailable() == false)
                return false;
            
            if (entry.RequiresNoCapture && PointerCaptureHelper.GetCapturingElement(target.panel, PointerId.mousePointerId) != null)
                return false;

            return true;
        }
        
        /// <summary>
        /// Stops propagation only for a runnable entry, so ancestors do not process a command this
        /// element will handle.
        /// </summary>
        void OnValidateCommandEvent(ICommandEvent evt)
        {
            if (!SearchUtility.ShouldHandleCommand(evt))
                return;
            
            var evtBase    = evt as EventBase;
            var entry = GetContextualMenuEntry(evt.commandName);
            if (!EvalutateShowEntry(entry)) return;
            
            evtBase.StopPropagation();
        }

        /// <summary>
        /// Runs the entry with the tracked mouse position or the target centre, then stops
        /// propagation.
        /// </summary>
        void OnExecuteCommandEvent(ICommandEvent evt)
        {
            if (!SearchUtility.ShouldHandleCommand(evt))
                return;

            var evtBase    = evt as EventBase;

            var entry = GetContextualMenuEntry(evt.commandName);
            if (!EvalutateShowEntry(entry)) return;
           
            entry.OnExecute?.Invoke(GetActionMenuPosition());
            evtBase.StopPropagation();
        }
        
        /// <summary>
        /// Entries are stored crosswise: path becomes CommandName, matched by command events, and
        /// commandName becomes MenuKey, matched by ExecuteItemByKey. The label is localized.
        /// commandName is tried first as shortcut id, else one is looked up from path. Found
        /// shortcut text is appended after a tab, e.g. "Copy" becomes "Copy\tCtrl+C". valid becomes
        /// RequiresNoCapture.
        /// </summary>
        public void AddMenuAction(string label, Action<Vector2> mouseUpEvent, Func<bool> showEntry = null, string path = null, string commandName = null, DropdownMenuAction.Status defaultStatus = DropdownMenuAction.Status.Normal, DropdownMenuAction.Status missingStatus = DropdownMenuAction.Status.Disabled, bool valid = true)
        {
            if (string.IsNullOrEmpty(label) == false)
            {
                label = L10n.Tr(label);

                var shortcut = commandName;
                if (string.IsNullOrEmpty(shortcut) && string.IsNullOrEmpty(path) == false)
                {
                    shortcut = ShortcutUtility.GetShortcutId(path);
                }

                if (string.IsNullOrEmpty(shortcut) == false)
                {
                    var shortcutString = ShortcutUtility.GetShortcutText(shortcut);
                    if (string.IsNullOrEmpty(shortcutString) == false)
                        label += '\t' + shortcutString;
                }
            }
            
            m_ContextualMenuActions.Add(new MenuEntry()
            {
                Label             = label,
                CommandName       = path,
                OnExecute         = mouseUpEvent,
                IsEnabledCheck    = showEntry,
                MenuKey           = commandName,
                EnabledStatus     = defaultStatus,
                DisabledStatus    = missingStatus,
                RequiresNoCapture = valid
            });
        }
        
        /// <summary>
        /// The optional path is stored as Label and used as the submenu path of the separator.
        /// </summary>
        public void AddSeparator(string path = null)
        {
            m_ContextualMenuActions.Add(new MenuEntry()
            {
                Label      = path,
                IsSeparator = true
            });
        }

        /// <summary>
        /// Linear search by CommandName (the path given to AddMenuAction); returns null when
        /// nothing matches.
        /// </summary>
        MenuEntry GetContextualMenuEntry(string commandName)
        {
            foreach (var entry in m_ContextualMenuActions)
            {
                if (entry.CommandName == commandName)
                    return entry;
            }

            return null;
        }
        
        MenuEntry GetContextualMenuEntryFromLabel(string label)
        {

            foreach (var entry in m_ContextualMenuActions)
            {
                if (entry.MenuKey == label)
                    return entry;
            }

            return null;
        }
        
        /// <summary>
        /// Looks up by MenuKey and runs the entry only when it is runnable, without touching any
        /// event propagation.
        /// </summary>
        public void ExecuteItemByKey(string label)
        {
            var entry = GetContextualMenuEntryFromLabel(label);
            if (!EvalutateShowEntry(entry))
                return;
            
            entry.OnExecute?.Invoke(GetActionMenuPosition());
        }
    }
}
