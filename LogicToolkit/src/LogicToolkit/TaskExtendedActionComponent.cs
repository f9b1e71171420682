/*
 * Adapts a wrapped action into a task that runs the action once per activation and then reports
 * the configured Result as Success or Failure.
 */
using System;
using Internal;
using UnityEngine;

namespace LogicToolkit
{
    [Serializable]
    [MenuName("")]
    [TargetType(typeof(ActionComponent))]
    internal class TaskExtendedActionComponent : ExtendedActivatableComponent, ITaskExecutor
    {
        [SerializeField]
        private InputField<bool> _Result = new InputField<bool>(true);
        private bool _WasInvoked = false;

        protected override void OnActivated()
        {
            base.OnActivated();
            _WasInvoked = false;
        }

        public TaskStatus OnExecute()
        {
            // Example: with Result false, the first call after activation runs the action and
            // returns Failure. Later calls return Failure without running the action until the
            // component is activated again.
            if (_WasInvoked is false)
            {
                var source1 = GetComponent() as IActionHandler;
                if (source1 != null)
                {
                    SafeInvokeExtensions.SafeInvoke(source1);
                }
                _WasInvoked = true;
            }

            return _Result.Value ? TaskStatus.Success : TaskStatus.Failure;
        }
    }
}
