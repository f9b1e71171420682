/*
 * Wraps an evaluator node and turns its answer into a cached condition result, which the
 * LogicalCondition settings can invert. Evaluate stores the result and raises ResultEvent only
 * when it differs from the last stored one.
 */
using System;
using Core;
using Internal;
using UnityEngine;

namespace LogicToolkit
{
    [Serializable]
    [MenuName("")]
    [TargetType(typeof(EvaluateComponent))]
    internal class ConditionExtendedEvaluateComponent : ExtendedActivatableComponent, IOperationEvaluator, IEvaluator
    {
        [SerializeField]
        private LogicalCondition _LogicalCondition;

        private bool _Result;
        private event Action ResultEvent;

        LogicalOperation IOperationEvaluator.Check() => _LogicalCondition.LogicalOperation;
        public bool IsSatisfied() => _Result;
        private void SetResult(bool value) => _Result = value;
        public void AddChangedHandler(Action callback) => ResultEvent += callback;
        public void SetSatisfiedChangedHandler(Action callback) => ResultEvent -= callback;

        public bool Evaluate()
        {
            var source1 = GetComponent() as IEvaluator;
            bool value = source1 != null && source1.Evaluate();

            if (_LogicalCondition.Invert)
            {
                value = !value;
            }

            // The cache starts false. Example: with Invert set and the source returning true,
            // value is false; if the last result was also false, nothing fires and false is
            // returned.
            if (IsSatisfied() == value)
            {
                return IsSatisfied();
            }

            SetResult(value);

            ResultEvent?.Invoke();
            return IsSatisfied();
        }
    }
}
