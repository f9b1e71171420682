/*
 * Wraps an EventComponent as a behavior-tree task. While active it subscribes to the wrapped
 * component's completion, reports Running until completion and then Success or Failure depending
 * on the _Result input. Update calls are forwarded to the wrapped component when it is an
 * IUpdateReceiver.
 */
using System;
using Internal;
using LogicToolkit.BehaviorDesigner;
using UnityEngine;

namespace LogicToolkit
{
    [Serializable]
    [MenuName("")]
    [TargetType(typeof(EventComponent))]
    internal class BehaviorTreeExtendedEventComponent : ExtendedActivatableComponent, IUpdateReceiver, ITaskExecutor
    {
        [SerializeField]
        private InputField<bool> _Result = new(true);

        private TaskStatus _TaskStatus;

        protected override void OnActivated()
        {
            // Reset on every activation so that a result from an earlier run is not reported
            // again.
            _TaskStatus = TaskStatus.Running;
            base.OnActivated();
            if (GetComponent() is IActionNotifier notifier)
            {
                notifier.AddCompletedHandler(OnExecutableEvent);
            }
        }

        protected override void OnDeactivated()
        {
            base.OnDeactivated();
            if (GetComponent() is IActionNotifier notifier)
            {
                notifier.RemoveCompletedHandler(OnExecutableEvent);
            }
        }

        private void OnExecutableEvent()
        {
            // _Result defaults to true, so completion means Success unless the input is set or
            // wired to false.
            _TaskStatus = _Result.Value ? TaskStatus.Success : TaskStatus.Failure;
        }

        void IUpdateReceiver.OnUpdate()
        {
            if (GetComponent() is IUpdateReceiver ur)
            {
                SafeInvokeExtensions.SafeInvoke(ur);
            }
        }

        TaskStatus ITaskExecutor.OnExecute()
        {
            return _TaskStatus;
        }
    }
}
