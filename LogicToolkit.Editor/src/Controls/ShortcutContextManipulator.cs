/*
 * Turns the target element into a keyboard-shortcut context. The context is registered with
 * ShortcutManager while the element sits on a panel and unregistered when it leaves. It reports
 * itself active only between the element gaining and losing focus. The four handlers are added and
 * removed together as one set.
 */
using UnityEditor;
using UnityEditor.ShortcutManagement;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UIElements;

namespace Controls
{
    internal abstract class ShortcutContextManipulator : Manipulator, IShortcutContext
    {
        /// <summary>
        /// Starts false, so this context stays inactive until focus first enters the target
        /// element.
        /// </summary>
        public bool active { get; private set; }

        protected override void RegisterCallbacksOnTarget()
        {
            target.RegisterCallback<AttachToPanelEvent>(Handle_AttachToPanel);
            target.RegisterCallback<DetachFromPanelEvent>(Handle_DetachFromPanel);
            target.RegisterCallback<FocusInEvent>(Handle_FocusIn);
            target.RegisterCallback<FocusOutEvent>(Handle_FocusOut);
        }

        protected override void UnregisterCallbacksFromTarget()
        {
            target.UnregisterCallback<AttachToPanelEvent>(Handle_AttachToPanel);
            target.UnregisterCallback<DetachFromPanelEvent>(Handle_DetachFromPanel);
            target.UnregisterCallback<FocusInEvent>(Handle_FocusIn);
            target.UnregisterCallback<FocusOutEvent>(Handle_FocusOut);
        }

        private void Handle_AttachToPanel(AttachToPanelEvent evt) => ShortcutManager.RegisterContext(this);
        private void Handle_DetachFromPanel(DetachFromPanelEvent evt) => ShortcutManager.UnregisterContext(this);
        private void Handle_FocusIn(FocusInEvent evt) => active = true;
        private void Handle_FocusOut(FocusOutEvent evt) => active = false;
    }
}
