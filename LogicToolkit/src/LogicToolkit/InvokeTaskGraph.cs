/*
 * Task component that runs a TaskGraph sub-graph through a SubGraphCaller and reports the
 * sub-graph's outcome as its task status. Activation starts the call with a completion callback.
 * The status stays Running until that callback reports, or becomes Failure at once if Activate
 * returns false.
 */
using System;
using Internal;
using UnityEngine;

namespace LogicToolkit
{
    [Serializable]
    [System.ComponentModel.DisplayName("Invoke")]
    [TargetFieldName("_Invoker")]
    [AssetGuid("")]
    internal class InvokeTaskGraph : TaskComponent, IPauseReceiver, IValueProvider
    {
        [SerializeField]
        [TargetType(typeof(TaskGraph))]
        private SubGraphCaller _Invoker = new SubGraphCaller();

        private Action<bool> _InvokeCallback;
        private TaskStatus _TaskStatus = TaskStatus.Running;

        #region implementation

        SubGraphCaller IValueProvider.GetProvidedValue() => _Invoker;

        protected override void OnActivated()
        {
            base.OnActivated();

            // The delegate is created once and reused on later activations rather than allocated
            // each time.
            if (_InvokeCallback == null)
                _InvokeCallback = InvokeCallback;

            _TaskStatus = TaskStatus.Running;
            if (!_Invoker.Activate(this, _InvokeCallback))
            {
                _TaskStatus = TaskStatus.Failure;
            }
        }

        private void InvokeCallback(bool stopped)
        {
            // The flag passed to the callback decides the result: true gives Success and false
            // gives Failure.
            _TaskStatus = stopped ? TaskStatus.Success : TaskStatus.Failure;
        }

        protected override void OnDeactivated()
        {
            base.OnDeactivated();

            if (_TaskStatus == TaskStatus.Running)
            {
                _Invoker.Play();
            }

            _Invoker.Deactivate();
        }

        protected override TaskStatus OnExecute()
        {
            if (_TaskStatus == TaskStatus.Running)
            {
                _Invoker.Pause();
            }

            return _TaskStatus;
        }

        void IPauseReceiver.OnPause(bool paused)
        {
            if (paused)
            {
                _Invoker.Resume();
            }
            else
            {
                _Invoker.Stop();
            }
        }

        #endregion
    }
}
