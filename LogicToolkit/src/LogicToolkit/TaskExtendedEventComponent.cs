/*
 * Turns an event component into a task. Each activation resets the status to Running and
 * subscribes to the wrapped component's completion; a publish sets Success, and deactivation
 * unsubscribes. Updates are passed on to the wrapped component when it receives them.
 */
using System;
using Internal;
using UnityEngine;

namespace LogicToolkit
{
    [Serializable]
    [MenuName("")]
    [TargetType(typeof(EventComponent))]
    [HideResultField()]
    internal class TaskExtendedEventComponent : ExtendedActivatableComponent, IUpdateReceiver, ITaskExecutor
    {
        private TaskStatus _Status;

        protected override void OnActivated()
        {
            _Status = TaskStatus.Running;
            base.OnActivated();

            if (GetComponent() is IActionNotifier notifier)
            {
                notifier.AddCompletedHandler(OnPublish);
            }
        }

        protected override void OnDeactivated()
        {
            base.OnDeactivated();

            if (GetComponent() is IActionNotifier notifier)
            {
                notifier.RemoveCompletedHandler(OnPublish);
            }
        }

        private void OnPublish()
        {
            // Success stays set for the rest of this activation, so later publishes change
            // nothing.
            _Status = TaskStatus.Success;
        }

        void IUpdateReceiver.OnUpdate()
        {
            if (GetComponent() is IUpdateReceiver updateReceiver)
            {
                SafeInvokeExtensions.SafeInvoke(updateReceiver);
            }
        }

        TaskStatus ITaskExecutor.OnExecute()
        {
            return _Status;
        }
    }
}
