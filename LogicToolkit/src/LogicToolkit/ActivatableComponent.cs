/*
 * Tracks an on/off state for a node component and runs a hook only when that state really changes.
 * Setting IActivatable.IsActive to its current value does nothing. A new value is stored first,
 * then OnActivated or OnDeactivated runs inside a PooledScope acquired for this component, and
 * finally ActiveEvent tells its subscribers the new state.
 */
using System;
using Internal;

namespace LogicToolkit
{
    public abstract class ActivatableComponent : NodeComponent, IActivatable
    {
        private bool _IsActive = false;
        private event Action<bool> ActiveEvent;

        public bool IsActive => _IsActive;

        bool IActivatable.IsActive
        {
            get => _IsActive;
            set
            {
                if (_IsActive != value)
                {
                    _IsActive = value;
                    // An exception from the hook is handed to AddCompletedHandler instead of being
                    // thrown, so the state has already changed and ActiveEvent still fires.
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
        }

        void IActivatable.AddCompletedHandler(Action<bool> callback) => ActiveEvent += callback;
        void IActivatable.RemoveCompletedHandler(Action<bool> callback) => ActiveEvent -= callback;

        // For derived classes only
        protected virtual void OnActivated() { }
        protected virtual void OnDeactivated() { }
    }
}
