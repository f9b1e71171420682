/*
 * Lets an evaluator component act as a task. Each execute step evaluates the wrapped component and
 * returns the status set for true (Success by default) or for false (Running by default). It
 * returns Failure when the wrapped component is not an IEvaluator.
 */
using System;
using Internal;
using UnityEngine;

namespace LogicToolkit
{
    [Serializable]
    [MenuName("")]
    [TargetType(typeof(EvaluateComponent))]
    [GroupName("Tasks")]
    internal class TaskExtendedEvaluateComponent : ExtendedActivatableComponent, ITaskExecutor
    {
        public TaskStatus OnExecute()
        {
            if (GetComponent() is IEvaluator evaluator)
            {
                return evaluator.Evaluate()
                    ? _TrueStatus.Value
                    : _FalseStatus.Value;
            }

            return TaskStatus.Failure;
        }

        [SerializeField]
        private InputField<TaskStatus> _TrueStatus = new InputField<TaskStatus>(TaskStatus.Success);
        [SerializeField]
        private InputField<TaskStatus> _FalseStatus = new InputField<TaskStatus>(TaskStatus.Running);
    }
}
