/*
 * Provides an abstract, click-through overlay that highlights a target element. It is absolutely
 * positioned, stays hidden until anchored, and starts one scale-pulse-and-fade animation in its
 * constructor. SetPingTarget attaches a manipulator that keeps the overlay's top-left on the
 * target's top-left, and the overlay becomes visible once the anchor reports a position change;
 * passing null hides it. The completion callback runs after the fade ends.
 */
using System;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;
using UnityEngine.UIElements.Experimental;
using Localization;

namespace Controls
{
    internal abstract class PingOverlay : VisualElement 
    {
        public const string PingElementClass = "ping-element";
        private readonly Action m_EffectShown;

        private AnchoredPositionManipulator m_TargetManipulator;

        public VisualElement GetPingTarget() => m_TargetManipulator?.Anchor;

        public void SetPingTarget(VisualElement value)
        {
            // Setting the same target again keeps the existing manipulator; any other value first
            // removes the old one.
            if (m_TargetManipulator?.Anchor == value)
                return;
                
            UnpingElement();
            if (value != null)
            {
                m_TargetManipulator = new AnchoredPositionManipulator(SpriteAlignment.TopLeft, value, SpriteAlignment.TopLeft, Vector2.zero);
                m_TargetManipulator.AddPositionChangedListener(OnAnchorPositionChanged);
                this.AddManipulator(m_TargetManipulator);
            }
            else
            {
                // No target to ping, make invisible
                style.display = DisplayStyle.None;
            }
        }
        
        
        public PingOverlay(Action animationFinished)
        {
            AddToClassList(StringTable.GetString365());
            m_EffectShown = animationFinished;

            this.pickingMode = PickingMode.Ignore;
            this.style.position = Position.Absolute;
            // set a "reset" style value for the field.
            this.style.display = DisplayStyle.None;
            
            // Timing: scale to 1.75 over 100 ms, back to 1 over 100 ms, then wait 2500 ms and fade
            // to zero opacity over 1500 ms, about 4200 ms in all before OnEffectShown.
            var animation = this.experimental.animation;
            animation.Scale(1.75f, 100).OnCompleted(() =>
            {
                animation.Scale(1f, 100).OnCompleted(() =>
                {
                    schedule.Execute(() => TransitionAnimationExtensions.FadeOpacity(animation, 0f, 1500)
                        .OnCompleted(OnEffectShown)).ExecuteLater(2500 /* ms */);
                });
            });
        }

        private void UnpingElement()
        {
            if (m_TargetManipulator != null)
            {
                this.RemoveManipulator(m_TargetManipulator);
                m_TargetManipulator = null;
            }
        }

        private void OnAnchorPositionChanged()
        {
            style.display = DisplayStyle.Flex;
        }

        private void OnEffectShown()
        {
            m_EffectShown?.Invoke();
        }
    }
}
