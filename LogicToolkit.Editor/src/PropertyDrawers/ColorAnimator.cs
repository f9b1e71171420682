/*
 * Drives a highlight colour across a set of ColorHighlight targets tied to one VisualElement.
 * SetHighlighted(true) snaps every target to a colour read from a custom style property, falling
 * back to a default; SetHighlighted(false) resumes a scheduled item that, on each tick, blends
 * from that colour back to each target's captured CurrentColor over Duration milliseconds, then
 * calls ClearColor and pauses. Style resolution updates the colour and reapplies it while
 * highlighted.
 */
using System;
using System.Collections.Generic;
using Controls;
using Localization;
using Metadata;
using UnityEngine;
using UnityEngine.UIElements;

namespace PropertyDrawers
{
    internal abstract class TypeMatcher
    {
        public abstract bool MatchesType(Type type);
    }
    
    internal class ColorAnimator
    {
        private readonly VisualElement _visualElement;
        private readonly List<ColorHighlight> _callbacks;
        private IVisualElementScheduledItem _stateTransition;
        private bool _inMode;
        private long _time;
        /// <summary>
        /// Fade length in milliseconds, the same unit as TimerState.deltaTime that is added to
        /// _time.
        /// </summary>
        public long Duration = 200;

        /// <summary>
        /// Resolved from the element's custom style; the default is used until a style supplies a
        /// value.
        /// </summary>
        private readonly ColorStyleBinding _disableColor = new ColorStyleBinding(StringTable.GetString168())
        {
            DefaultValue = new Color(0f, 0.7529f, 1f)
        };
        
        public ColorAnimator(VisualElement visualElement)
        {
            _callbacks = new List<ColorHighlight>();
            _visualElement = visualElement;
            _visualElement.RegisterCallback<CustomStyleResolvedEvent>(OnCustomStyleResolved, TrickleDown.NoTrickleDown);
            // Until(() => false) never ends the item, so it is created once here, paused, and
            // resumed only by SetHighlighted(false).
            _stateTransition = _visualElement.schedule.Execute(OnChangeState).Until(() => false);
            _stateTransition.Pause();
        }

        private void OnCustomStyleResolved(CustomStyleResolvedEvent evt)
        {
            var customStyle = evt.customStyle;
            _disableColor.ResolveFromStyle(customStyle);
            // When not highlighted the new colour is only cached for the next highlight.
            if (!_inMode) return;
            foreach (var callback in _callbacks)
            {
                callback.ApplyColor(_disableColor.GetResolvedValue());
            }
        }

        public void AddTarget(ColorHighlight element)
        {
            // Duplicate targets are ignored, so each one receives each colour update once.
            if (!_callbacks.Contains(element)) _callbacks.Add(element);
        }
        
        public void RemoveTarget(ColorHighlight element)
        {
            _callbacks.Remove(element);
        }

        public void SetHighlighted(bool mode)
        {
            if (_inMode == mode) return;
            // Re-highlighting mid-fade just stops the fade; CurrentColor is not recaptured, so the
            // earlier snapshot remains the colour to fade back to.
            if (_stateTransition.isActive)
            {
                _stateTransition.Pause();
            }
            else if (!_inMode)
            {
                // Entering highlight from rest captures each target's own colour as the fade-out
                // end point.
                foreach (var callback in _callbacks)
                {
                    callback.RefreshColor();
                }
            }

            _inMode = mode;
            if (mode)
            {
                foreach (var nodeElement in _callbacks)
                {
                    nodeElement.ApplyColor(_disableColor.GetResolvedValue());
                }
            }
            else
            {
                // Resets the clock so the fade starts from full highlight colour.
                _time = 0;
                _stateTransition.Resume();
            }
        }

        private void OnChangeState(TimerState timerState)
        {
            // With no targets the item pauses itself instead of ticking idly.
            if (_callbacks.Count == 0)
            {
                _stateTransition.Pause();
                return;
            }
            _time += timerState.deltaTime;
            // For example, with Duration 200 and 50 ms elapsed, t is 0.25 and each target sits a
            // quarter of the way from the highlight colour to its CurrentColor.
            var t = (float)_time / Duration;
            if (t >= 1f)
            {
                foreach (var callback in _callbacks)
                {
                    // When the fade completes, targets reset through ResetColor instead of keeping
                    // the final blended value.
                    callback.ClearColor();
                }
                _stateTransition.Pause();
            }
            else
            {
                foreach (var callback in _callbacks)
                {
                    callback.ApplyColor(Color.Lerp(_disableColor.GetResolvedValue(), callback.CurrentColor, t));
                }
            }
        }
    }
}

namespace Metadata
{
    /// <summary>
    /// Subclasses supply the colour to return to, how to reset it, and how to apply a colour;
    /// ColorAnimator uses only the public members.
    /// </summary>
    internal abstract class ColorHighlight
    {
        public Color CurrentColor { get; private set; }

        protected abstract Color GetTargetColor();
        protected abstract void ResetColor();
        public abstract void ApplyColor(Color value);

        public void RefreshColor()
        {
            // Snapshot taken when highlighting starts from rest and used as the fade's end colour.
            CurrentColor = GetTargetColor();
        }

        public void ClearColor()
        {
            ResetColor();
        }
    }
}
