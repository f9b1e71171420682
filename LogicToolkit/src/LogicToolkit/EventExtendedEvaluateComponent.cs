/*
 * Polls a wrapped evaluator on every update and raises its event each time the evaluation is true,
 * not only when it turns true. A missing wrapped component, or one that is not an evaluator, never
 * raises it.
 */
using System;
using Internal;
using UnityEngine;

namespace LogicToolkit
{
    [Serializable]
    [MenuName("")]
    [TargetType(typeof(EvaluateComponent))]
    [GroupName("Events")]
    internal class EventExtendedEvaluateComponent : ExtendedComponent, IActionNotifier, IUpdateReceiver
    {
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
            var source1 = GetComponent() as IEvaluator;
            if (source1 != null && source1.Evaluate())
            {
                Event?.Invoke();
            }
        }
    }
}
