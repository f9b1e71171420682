/*
 * Base for mouse drags that hold mouse capture from a mouse down until the matching mouse up. A
 * mouse down that passes the activator check goes to the subclass's OnMouseDown, and capture
 * begins only if that call stops propagation. While active, moves go to OnMouseMove, and a
 * qualifying mouse up runs OnMouseUp and ends the capture. Losing capture deactivates without
 * releasing. Each change of the active state toggles a table-named USS class on the target and
 * calls the active-change handlers.
 */
using System;

using Localization;

using UnityEngine;
using UnityEngine.UIElements;

namespace Controls
{
    internal abstract class MouseCaptureManipulator : MouseManipulator
    {
        #region Public Events

        /// <summary>
        /// Adds a handler without a lock. It combines against the delegate it read and swaps the
        /// result in only if the field still holds that delegate, retrying otherwise, so a
        /// concurrent change is not lost.
        /// </summary>
        public void AddActiveChangedHandler(Action<bool> value)
        {
            Action<bool> expected;
            Action<bool> current = this.m_OnActiveChange;
            do
            {
                expected = current;
                Action<bool> updated = (Action<bool>)Delegate.Combine(expected, value);
                current = System.Threading.Interlocked.CompareExchange(ref this.m_OnActiveChange, updated, expected);
            } while ((object)current != (object)expected);
        }

        public void RemoveActiveChangedHandler(Action<bool> value)
        {
            Action<bool> expected;
            Action<bool> current = this.m_OnActiveChange;
            do
            {
                expected = current;
                Action<bool> updated = (Action<bool>)Delegate.Remove(expected, value);
                current = System.Threading.Interlocked.CompareExchange(ref this.m_OnActiveChange, updated, expected);
            } while ((object)current != (object)expected);
        }

        #endregion Public Events

        #region Public Properties

        public bool IsActive()
        {
            return this.m_Active;
        }

        private void SetActive(bool active)
        {
            // The class toggle and the handlers run only on a real change, so repeated calls with
            // the same state do nothing.
            if (this.m_Active != active)
            {
                this.m_Active = active;

                this.target.EnableInClassList(StringTable.GetString341(), this.IsActive());
                if (this.m_OnActiveChange != null)
                {
                    this.m_OnActiveChange(this.m_Active);
                }
            }
        }

        #endregion Public Properties

        #region Constructors

        public MouseCaptureManipulator() : this(TrickleDownMode.NoTrickleDown)
        {
        }

        public MouseCaptureManipulator(TrickleDownMode trickleDownMode)
        {
            this.m_TrickleDownMode = trickleDownMode;
        }

        #endregion Constructors

        #region Protected Enums

        /// <summary>
        /// Chooses the phase in which the mouse down handler listens; Both listens in both the
        /// trickle-down and the bubble-up phase.
        /// </summary>
        public enum TrickleDownMode
        {
            NoTrickleDown = 0,
            TrickleDown = 1,
            Both = 2
        }

        #endregion Protected Enums

        #region Protected Methods

        protected abstract void OnMouseDown(MouseDownEvent evt);

        protected abstract void OnMouseMove(MouseMoveEvent evt);

        protected override void RegisterCallbacksOnTarget()
        {
            switch (this.m_TrickleDownMode)
            {
                case TrickleDownMode.NoTrickleDown:
                    this.target.RegisterCallback<MouseDownEvent>(this.HandleMouseDown);
                    break;

                case TrickleDownMode.TrickleDown:
                    this.target.RegisterCallback<MouseDownEvent>(this.HandleMouseDown, TrickleDown.TrickleDown);
                    break;

                // With Both, one click can reach HandleMouseDown twice. If the trickle-down call
                // began capture, the second call finds it active and stops the event at once.
                case TrickleDownMode.Both:
                    this.target.RegisterCallback<MouseDownEvent>(this.HandleMouseDown, TrickleDown.TrickleDown);
                    this.target.RegisterCallback<MouseDownEvent>(this.HandleMouseDown);
                    break;
            }

            this.target.RegisterCallback<MouseMoveEvent>(this.HandleMouseMove);
            this.target.RegisterCallback<MouseUpEvent>(this.HandleMouseUp);
            this.target.RegisterCallback<MouseCaptureOutEvent>(this.HandleMouseCaptureOut);
        }

        protected override void UnregisterCallbacksFromTarget()
        {
            switch (this.m_TrickleDownMode)
            {
                case TrickleDownMode.NoTrickleDown:
                    this.target.UnregisterCallback<MouseDownEvent>(this.HandleMouseDown);
                    break;

                case TrickleDownMode.TrickleDown:
                    this.target.UnregisterCallback<MouseDownEvent>(this.HandleMouseDown, TrickleDown.TrickleDown);
                    break;

                case TrickleDownMode.Both:
                    this.target.UnregisterCallback<MouseDownEvent>(this.HandleMouseDown, TrickleDown.TrickleDown);
                    this.target.UnregisterCallback<MouseDownEvent>(this.HandleMouseDown);
                    break;
            }

            this.target.UnregisterCallback<MouseMoveEvent>(this.HandleMouseMove);
            this.target.UnregisterCallback<MouseUpEvent>(this.HandleMouseUp);
            this.target.UnregisterCallback<MouseCaptureOutEvent>(this.HandleMouseCaptureOut);
        }

        protected virtual void OnMouseUp(MouseUpEvent evt)
        {
        }

        protected virtual void OnMouseCaptureOut(MouseCaptureOutEvent evt)
        {
        }

        public void BeginCapture()
        {
            // Does nothing while already active, so capture is not taken twice.
            if (this.IsActive())
                return;

            this.SetActive(true);
            this.target.CaptureMouse();
        }

        protected virtual void OnDeactivate()
        {
        }

        private void Deactivate()
        {
            // OnDeactivate runs while the state is still active, so subclasses see IsActive true
            // during cleanup. hotControl is then reset to 0 so that IMGUI sees no control holding
            // the mouse.
            this.OnDeactivate();

            this.SetActive(false);

            GUIUtility.hotControl = 0;
        }

        public void EndCapture()
        {
            if (!this.IsActive())
                return;

            // Deactivating before ReleaseMouse means that if the release raises a
            // MouseCaptureOutEvent, HandleMouseCaptureOut finds the manipulator inactive and does
            // not run OnDeactivate again.
            this.Deactivate();

            this.target.ReleaseMouse();
        }

        private void HandleMouseDown(MouseDownEvent evt)
        {
            if (this.IsActive())
            {
                evt.StopImmediatePropagation();
                return;
            }

            // Another element already holding the mouse pointer blocks a new capture; an event
            // target that is not a VisualElement is checked with a null panel.
            if (PointerCaptureHelper.GetCapturingElement((((evt.target as VisualElement) == null) ? null : ((VisualElement)evt.target).panel), PointerId.mousePointerId) != null)
            {
                return;
            }

            if (!this.CanStartManipulation(evt))
            {
                return;
            }

            this.OnMouseDown(evt);
            // A subclass asks for capture by stopping propagation in OnMouseDown; without that,
            // nothing begins.
            if (evt.isPropagationStopped)
            {
                this.BeginCapture();
            }
        }

        private void HandleMouseMove(MouseMoveEvent evt)
        {
            if (!this.IsActive())
                return;

            this.OnMouseMove(evt);
        }

        private void HandleMouseUp(MouseUpEvent evt)
        {
            if (!this.IsActive())
                return;

            // A mouse up that fails the activator check, such as one from a different button,
            // leaves the capture running.
            if (!this.CanStopManipulation(evt))
            {
                return;
            }

            // OnMouseUp runs before the capture ends, so the subclass still sees it active.
            this.OnMouseUp(evt);
            this.EndCapture();
            evt.StopPropagation();
        }

        private void HandleMouseCaptureOut(MouseCaptureOutEvent evt)
        {
            // Capture is already gone here, so this only deactivates and does not call
            // ReleaseMouse.
            if (this.IsActive())
            {
                this.OnMouseCaptureOut(evt);
                this.Deactivate();
            }
        }

        #endregion Protected Methods

        #region Private Fields

        private Action<bool> m_OnActiveChange = null;

        private bool m_Active = false;

        private readonly TrickleDownMode m_TrickleDownMode = TrickleDownMode.NoTrickleDown;

        #endregion Private Fields
    }
}
