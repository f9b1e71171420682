/*
 * Supplies a fixed tooltip for a label two levels below the target element the first time a
 * tooltip is requested for it, then removes itself.
 */
using UnityEngine.UIElements;

namespace Controls
{
    internal class TooltipSetter : Manipulator
    {
        private string m_Tooltip;
        public TooltipSetter(string tooltip)
        {
            m_Tooltip = tooltip;
        }
        
        protected override void RegisterCallbacksOnTarget()
        {
            target.RegisterCallback<TooltipEvent>(OnTooltipAutoApplyApplied);   
        }

        protected override void UnregisterCallbacksFromTarget()
        {
            target.UnregisterCallback<TooltipEvent>(OnTooltipAutoApplyApplied);
        }

        void OnTooltipAutoApplyApplied(TooltipEvent evt)
        {
            // Tooltip events from other elements pass through untouched. The text is also stored
            // on the label itself, so later requests are served without this manipulator.
            if(evt.target is Label lbl && lbl.parent?.parent == target)
            {
                evt.tooltip = m_Tooltip;
                evt.rect = lbl.worldBound;
                evt.StopPropagation();
                lbl.tooltip = m_Tooltip;
                // Only need the event once
                target.RemoveManipulator(this);
            }

            
        }
    }
}
