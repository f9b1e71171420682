/*
 * Holds an active flag and a progress value, raising a change event for each only when a set
 * actually changes the stored value. Activity listeners attach through IActivatable, and progress
 * listeners through the internal add and remove methods.
 */
using Internal;

namespace LogicToolkit
{
    /// <summary>
    /// Class that represents the controller of the status and progress between ProgressPort.
    /// </summary>
    public class ProgressPlayer : IActivatable
    {
        private bool _IsActive = false;
        public bool IsActive { get => _IsActive;
            set
            {
                // Assigning the current value again returns early, so listeners get no duplicate
                // notifications.
                if(_IsActive == value)
                {
                    return;
                }
                _IsActive = value;
                _OnActivityChanged?.Invoke(_IsActive);
            }
        }

        private float _CurrentProgress = 0.0f;
        public float CurrentProgress { get => _CurrentProgress;
            set
            {
                // Exact float equality decides what counts as a change. Setting 0.5 twice raises
                // one event, but 0.5 then 0.50001 raises two.
                if(_CurrentProgress == value)
                {
                    return;
                }
                _CurrentProgress = value;
                _OnProgressChanged?.Invoke(_CurrentProgress);
            }
        }

        void IActivatable.AddCompletedHandler(System.Action<bool> callback) => _OnActivityChanged += callback;
        void IActivatable.RemoveCompletedHandler(System.Action<bool> callback) => _OnActivityChanged -= callback;

        private event System.Action<bool> _OnActivityChanged;
        private event System.Action<float> _OnProgressChanged;

        internal void AddProgressHandler(System.Action<float> callback) => _OnProgressChanged += callback;
        internal void RemoveProgressHandler(System.Action<float> callback) => _OnProgressChanged -= callback;
    }
}
