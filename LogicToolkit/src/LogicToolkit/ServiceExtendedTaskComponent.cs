/*
 * Runs a wrapped task on every update and publishes its status to the Status port, including
 * Running.
 */
using System;
using Internal;
using UnityEngine;

namespace LogicToolkit
{
    [Serializable]
    [MenuName("")]
    [TargetType(typeof(TaskComponent))]
    internal class ServiceExtendedTaskComponent : ExtendedActivatableComponent, IUpdateReceiver
    {
        [SerializeField, FieldOrder(-1000)]
        private InputField<bool> _Repeat = new InputField<bool>(true);
        [SerializeField]
        private OutputDataPort<TaskStatus> _Status = new OutputDataPort<TaskStatus>();

        protected override void OnActivated()
        {
            base.OnActivated();
        }

        void IUpdateReceiver.OnUpdate()
        {
            var source1 = GetComponent() as ITaskExecutor;
            if (source1 != null)
            {
                var value = SafeInvokeExtensions.SafeInvoke(source1);
                _Status.SetValue(value);

                // Once the task stops running and Repeat is on, switching the wrapped component
                // off and on restarts it, so the next update begins a fresh run.
                if (value != TaskStatus.Running && _Repeat.Value && GetComponent() is IActivatable source2)
                {
                    source2.IsActive = false;
                    source2.IsActive = true;
                }
            }
        }
    }
}
