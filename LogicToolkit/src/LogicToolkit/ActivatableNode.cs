/*
 * Base node that keeps an active flag and turns each change of it into an OnActivated or
 * OnDeactivated call, followed by the IsActiveChanged event. Setting the same value again returns
 * early, so each hook runs only on a real change.
 */
using System;
using UnityEngine;
using Internal;

namespace LogicToolkit
{
    public abstract class ActivatableNode : Node, IActivatable
    {
        [NonSerialized]
        bool _IsActive = false;

        event Action<bool> IsActiveChanged;

        void IActivatable.AddCompletedHandler(Action<bool> action)
        {
            IsActiveChanged += action;
        }

        void IActivatable.RemoveCompletedHandler(Action<bool> action)
        {
            IsActiveChanged -= action;
        }

        bool IActivatable.IsActive
        {
            get => _IsActive;
            set
            {
                if (_IsActive == value) return;

                using var scope = PooledScope<Node>.Acquire(this);

                // The flag is set before the hooks run, so code inside OnActivated already sees
                // IsActive as true.
                _IsActive = value;
                if (_IsActive)
                {
                    OnActivated();
                }
                else
                {
                    OnDeactivated();
                }
                IsActiveChanged?.Invoke(_IsActive);
            }
        }

        public bool IsActive
        {
            get => ((IActivatable)this).IsActive;
            internal set => ((IActivatable)this).IsActive = value;
        }

        protected virtual void OnActivated() { }
        protected virtual void OnDeactivated() { }
    }
}
