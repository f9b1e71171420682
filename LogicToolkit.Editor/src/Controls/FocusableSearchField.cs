/*
 * A toolbar search field that, while focus tracking is on, keeps keyboard focus in its text input.
 * Turning tracking on registers focus, blur and attach handlers, and focuses at once if the field
 * is already on a panel. Focus on the field is passed to the inner text element. A blur toward an
 * element outside the field schedules focus to return.
 */
using Localization;
using UnityEditor.UIElements;
using UnityEngine.UIElements;

namespace Controls
{
    internal class FocusableSearchField : ToolbarSearchField
    {
        private TextElement m_TextElement;
        private bool m_IsFocusTracking = false;

        public FocusableSearchField()
        {
            // The inner text element is looked up by a class name from the string table.
            m_TextElement = this.Q<TextElement>(null, StringTable.GetString386());
        }

        public bool GetIsFocusTracking() => m_IsFocusTracking;

        public void SetIsFocusTracking(bool value)
        {
            // Equal values return early, so the handlers are never registered twice.
            if (m_IsFocusTracking == value)
                return;

            if (m_IsFocusTracking)
            {
                UnregisterCallback<FocusEvent>(OnFocus);
                UnregisterCallback<BlurEvent>(OnBlur);
                UnregisterCallback<AttachToPanelEvent>(OnAttachedToPanel);
            }

            m_IsFocusTracking = value;

            if (m_IsFocusTracking)
            {
                RegisterCallback<FocusEvent>(OnFocus);
                RegisterCallback<BlurEvent>(OnBlur);
                RegisterCallback<AttachToPanelEvent>(OnAttachedToPanel);
                if (panel != null)
                {
                    Focus();
                }
            }
        }

        private void OnAttachedToPanel(AttachToPanelEvent evt)
        {
            Focus();
        }

        private void OnFocus(FocusEvent evt)
        {
            m_TextElement.Focus();
        }

        private void OnBlur(BlurEvent evt)
        {
            var related = evt.relatedTarget as VisualElement;
            // A blur with no related target is ignored, as is a move to another element inside
            // this field.
            if (related != null && related.GetFirstAncestorOfType<FocusableSearchField>() != this)
            {
                // Deferred to the scheduler, so focus is restored after the current focus change
                // has finished rather than during it.
                schedule.Execute(RestoreFocus);
            }
        }

        private void RestoreFocus()
        {
            Focus();
        }
    }
}
