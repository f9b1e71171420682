/*
 * Runs a wrapped task on every update and raises an event once the task finishes. Success or
 * Failure writes true or false to the Result port before the event fires, so listeners read the
 * new value. A Running status writes nothing and raises nothing.
 */
using System;
using Internal;
using UnityEngine;

namespace LogicToolkit
{
    [Serializable]
    [MenuName("")]
    [TargetType(typeof(TaskComponent))]
    [GroupName("Events")]
    internal class EventExtendedTaskComponent : ExtendedActivatableComponent, IActionNotifier, IUpdateReceiver
    {
        [SerializeField, FieldOrder(-1000)]
        private InputField<bool> _Repeat = new InputField<bool>(true);
        [SerializeField]
        private OutputDataPort<bool> _Result = new OutputDataPort<bool>();
        internal static string ResultFieldPropertyName => nameof(_Result);

        private event Action Event;

        public void AddCompletedHandler(Action callback)
        {
            Event += callback;
        }

        public void RemoveCompletedHandler(Action callback)
        {
            Event -= callback;
        }

        void IUpdateReceiver.OnUpdate()
        {
            var source1 = GetComponent() as ITaskExecutor;
            if (source1 != null)
            {
                var status = SafeInvokeExtensions.SafeInvoke(source1);
                switch (status)
                {
                    case TaskStatus.Success:
                        _Result.SetValue(true);
                        Event?.Invoke();
                        break;
                    case TaskStatus.Failure:
                        _Result.SetValue(false);
                        Event?.Invoke();
                        break;
                }

                // When the task is no longer running and Repeat is on, switching the wrapped
                // component off and on restarts it for the next update. With Repeat off, later
                // updates still call the task without a restart.
                if (status != TaskStatus.Running && _Repeat.Value && GetComponent() is IActivatable source2)
                {
                    source2.IsActive = false;
                    source2.IsActive = true;
                }
            }
        }
    }
}
