/*
 * Wraps one inner evaluator, optionally inverts its result according to a serialized
 * LogicalCondition, and caches the outcome in IsSatisfied. Handlers registered on the change
 * delegate run only when an Evaluate call flips that cached value, and Check exposes the
 * condition's operator so ConditionChain can join several of these evaluators.
 */
using System;
using System.Diagnostics;
using Internal;
using LogicToolkit;
using UnityEngine;

namespace Core
{
    [Serializable]
    [IgnoreGenerator]
    internal class ConditionalEvaluator<T0> : IOperationEvaluator, IEvaluator where T0 : IEvaluator
    {
        [SerializeField] private T0 _Evaluator;
        [SerializeField] private LogicalCondition _LogicalCondition;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Action _SatisfiedChanged;

        internal static string EvaluatorNameLabel => EncodedStrings.StringTable.GetString102();
        internal static string ConditionNameLabel => EncodedStrings.StringTable.GetString103();

        public T0 Evaluator => _Evaluator;

        LogicalOperation IOperationEvaluator.Check() => _LogicalCondition.LogicalOperation;

        /// <summary>
        /// Starts false, so a first Evaluate that yields false raises no change notification.
        /// </summary>
        public bool IsSatisfied { get; private set; }

        bool IOperationEvaluator.IsSatisfied() => IsSatisfied;

        public void AddChangedHandler(Action handler)
        {
            _SatisfiedChanged += handler;
        }

        /// <summary>
        /// Unsubscribes the handler from the same delegate that AddChangedHandler adds to.
        /// </summary>
        public void SetSatisfiedChangedHandler(Action handler)
        {
            _SatisfiedChanged -= handler;
        }

        public bool Evaluate()
        {
            bool result = _Evaluator.Evaluate();
            if (_LogicalCondition.Invert)
                result = !result;

            // Example: with the cached value false and Invert set, an inner true becomes false, so
            // nothing changes and no handler runs; with Invert clear the value flips to true and
            // handlers fire after IsSatisfied is updated.
            if (IsSatisfied != result)
            {
                IsSatisfied = result;
                _SatisfiedChanged?.Invoke();
            }

            return IsSatisfied;
        }
    }
}
