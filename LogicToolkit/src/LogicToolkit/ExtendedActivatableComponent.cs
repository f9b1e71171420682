/*
 * Gives an extension component its own active state and keeps the wrapped component in step with
 * it. When the wrapped component is activatable, a change is passed to it first. The new value is
 * then stored here, OnActivated or OnDeactivated runs, and ActiveEvent fires last.
 */
using System;
using Internal;

namespace LogicToolkit
{
    internal abstract class ExtendedActivatableComponent : ExtendedComponent, IActivatable
    {
        private event Action<bool> ActiveEvent;
        public void AddCompletedHandler(Action<bool> callback) => ActiveEvent += callback;
        public void RemoveCompletedHandler(Action<bool> callback) => ActiveEvent -= callback;

        private bool _IsActive = false;

        public bool IsActive
        {
            get => _IsActive;
            set
            {
                if (_IsActive == value)
                {
                    return;
                }

                // The wrapped component switches before the hooks run, so derived OnActivated code
                // sees it already active and OnDeactivated code sees it already inactive.
                if (GetComponent() is IActivatable source1)
                {
                    source1.IsActive = value;
                }

                _IsActive = value;

                // A hook exception is handed to AddCompletedHandler rather than thrown, so
                // subscribers are still told.
                try
                {
                    using (PooledScope<NodeComponent>.Acquire(this))
                    {
                        if (_IsActive)
                        {
                            OnActivated();
                        }
                        else
                        {
                            OnDeactivated();
                        }
                    }
                }
                catch (Exception e)
                {
                    AddCompletedHandler(e);
                }

                ActiveEvent?.Invoke(_IsActive);
            }
        }

        // For derived classes only
        protected virtual void OnActivated() { }
        protected virtual void OnDeactivated() { }
    }
}
