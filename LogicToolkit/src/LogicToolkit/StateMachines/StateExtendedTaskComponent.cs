/*
 * Runs the wrapped component as a task on each update and maps its status to the completed signal:
 * Running resets it, Success sends true and Failure sends false. Any other status leaves the
 * signal unchanged, and a component that is not an ITaskExecutor resets it.
 */
using EncodedStrings;
using Internal;
using System;
using System.Runtime.CompilerServices;
using UnityEditor;
using UnityEngine;

namespace LogicToolkit.StateMachines
{
    [Serializable]
    [MenuName("")]
    [TargetType(typeof(TaskComponent))]
    internal class StateExtendedTaskComponent : ExtendedActivatableComponent, IUpdateReceiver
    {
        [SerializeField]
        private OutputSignalPort _Completed;

        internal static string CompletedPortName => StringTable.GetString132();

        public void OnUpdate()
        {
            if (GetComponent() is ITaskExecutor taskExecutor)
            {
                // The task is invoked through SafeInvoke once per update.
                switch (SafeInvokeExtensions.SafeInvoke(taskExecutor))
                {
                    case TaskStatus.Running:
                        _Completed.Reset();
                        break;
                    case TaskStatus.Success:
                        _Completed.Send(true);
                        break;
                    case TaskStatus.Failure:
                        _Completed.Send(false);
                        break;
                }
            }
            else _Completed.Reset();
        }
    }
}
