/*
 * Base for decorators that decide with a bool from OnEvaluate, inverted on request and cached so
 * change handlers hear only flips. The node's abort chain drives AddCompletedHandler, whose true
 * and false transitions call OnEnterEvaluation and OnLeaveEvaluation. The chain reads the abort
 * flags and logical operation through the interface members.
 */
using System;
using Core;
using Internal;
using UnityEngine;

namespace LogicToolkit.BehaviorTrees
{
    /// <summary>
    ///     Extendable decorator class. Always has an <see cref="IEvaluator" /> evaluation method.
    /// </summary>
    public abstract class EvaluateDecorator : Decorator, IAbortableEvaluator, IOperationEvaluator, IEvaluator
    {
        #region Variables
        [SerializeField] private AbortFlags          _AbortFlags     = AbortFlags.None;
        [SerializeField] private LogicalCondition    _LogicalCondition;
        private                  bool                _CachedResult;
        private                  bool                _HasEntered;
        private event            Action              _OnResultChanged;
        #endregion Variables

        #region Interfaces

        /// <summary>
        ///     Returns whether the decorator has entered evaluation state.
        /// </summary>
        bool IAbortableEvaluator.CanAbort() => _HasEntered;

        /// <summary>
        /// Repeated values return early, so each hook runs once per transition; the flag is stored
        /// before the hook runs, so it keeps its new value even if the hook throws.
        /// </summary>
        void IAbortableEvaluator.AddCompletedHandler(bool value)
        {
            if (_HasEntered == value)
                return;
            _HasEntered = value;
            try
            {
                if (_HasEntered)
                    OnEnterEvaluation();
                else
                    OnLeaveEvaluation();
            }
            catch (Exception exception)
            {
                // Exceptions from the hooks go to the AddCompletedHandler(Exception) overload
                // instead of reaching the node.
                AddCompletedHandler(exception);
            }
        }

        AbortFlags IAbortableEvaluator.Check() => _AbortFlags;

        LogicalOperation IOperationEvaluator.Check() => _LogicalCondition.LogicalOperation;

        bool IOperationEvaluator.IsSatisfied() => _CachedResult;

        void IOperationEvaluator.AddChangedHandler(Action handler)
        {
            _OnResultChanged += handler;
        }

        void IOperationEvaluator.SetSatisfiedChangedHandler(Action handler)
        {
            _OnResultChanged -= handler;
        }

        #endregion Interfaces

        #region Methods

        protected virtual void OnEnterEvaluation()
        {
        }

        /// <summary>
        ///     Here is the main evaluation method, returns the result to decide whether to execute its child and parent node.
        /// </summary>
        protected virtual bool OnEvaluate()
        {
            // The default is false, so a subclass that does not override it reads as not satisfied
            // unless Invert is set.
            return false;
        }

        protected virtual void OnLeaveEvaluation()
        {
        }

        /// <summary>
        ///     Call this evaluation method to obtain result.
        /// </summary>
        bool IEvaluator.Evaluate()
        {
            var result = OnEvaluate();

            if (_LogicalCondition.Invert)
                result = !result;

            // Example: OnEvaluate returns false with Invert on, so true is returned; if the cache
            // held false, it becomes true and handlers fire once, and later true results fire
            // nothing.
            if (_CachedResult != result)
            {
                _CachedResult = result;
                _OnResultChanged?.Invoke();
            }

            return result;
        }

        #endregion Methods
    }
}
