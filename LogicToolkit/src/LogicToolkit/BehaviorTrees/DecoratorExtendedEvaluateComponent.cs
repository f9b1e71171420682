/*
 * Decorator-side wrapper around an evaluate component, adding a mode, abort flags and a logical
 * condition. Evaluate-mode instances join the node's abort chain, where AddCompletedHandler only
 * records the entered flag; LoopCheck-mode instances are asked through IConditionCheck.Check after
 * each finished run. Both paths call the IEvaluator from GetComponent, treat a missing one as
 * false, and apply the inversion.
 */
using System;
using Core;
using EncodedStrings;
using Internal;
using Object = UnityEngine.Object;

namespace LogicToolkit.BehaviorTrees
{
    [Serializable]
    [MenuName("")]
    [TargetType(typeof(EvaluateComponent))]
    internal class DecoratorExtendedEvaluateComponent : ExtendedActivatableComponent, IAbortableEvaluator, IOperationEvaluator, IEvaluator, IConditionCheck
    {
        internal static string GetLocalizedLabel() => StringTable.GetString140();

        internal static string GetLocalizedTooltip() => StringTable.GetString141();

        internal static string GetLocalizedHelp() => StringTable.GetString103();

        // Variables

        [UnityEngine.SerializeField] private DecoratorMode _Mode = DecoratorMode.Evaluate;
        internal static string GetModeFieldName() => nameof(_Mode);
        /// <summary>
        /// Compared against the node's required mask in CheckDecoratorAborts.
        /// </summary>
        [UnityEngine.SerializeField] private AbortFlags _AbortFlags = AbortFlags.None;
        internal static string GetAbortFlagsFieldName() => nameof(_AbortFlags);
        [UnityEngine.SerializeField] private LogicalCondition _LogicalCondition;
        internal static string GetLogicalConditionFieldName() => nameof(_LogicalCondition);
        /// <summary>
        /// Set through AddCompletedHandler; unlike in EvaluateDecorator, changing it triggers no
        /// callbacks.
        /// </summary>
        private bool _HasEntered = false;
        private bool _CachedResult = false;
        private event Action _OnResultChanged;

        // Properties

        public void AddChangedHandler(Action handler)
        {
            _OnResultChanged += handler;
        }

        /// <summary>
        /// Despite its name, this removes the handler from the change event.
        /// </summary>
        public void SetSatisfiedChangedHandler(Action handler)
        {
            _OnResultChanged -= handler;
        }

        bool IAbortableEvaluator.CanAbort() => _HasEntered;

        void IAbortableEvaluator.AddCompletedHandler(bool value)
        {
            if (_HasEntered == value)
                return;
            _HasEntered = value;
        }

        AbortFlags IAbortableEvaluator.Check() => _AbortFlags;

        LogicalOperation IOperationEvaluator.Check() => _LogicalCondition.LogicalOperation;

        public bool IsSatisfied() => _CachedResult;

        internal DecoratorMode GetMode() => _Mode;

        // Methods
        /// <summary>
        ///     Call the evaluator and return its evaluation result.
        /// </summary>
        bool IEvaluator.Evaluate()
        {
            var ev = GetComponent() as IEvaluator;
            var result = ev != null && ev.Evaluate();

            if (_LogicalCondition.Invert)
                result = !result;

            // The cache and the event change only when the outcome flips. Example: the wrapped
            // evaluator returns false with Invert on, giving true; if the cache held false,
            // handlers fire once.
            if (_CachedResult != result)
            {
                _CachedResult = result;
                _OnResultChanged?.Invoke();
            }

            return result;
        }

        /// <summary>
        /// Gives the same result as Evaluate but leaves the cache alone and raises no change event.
        /// </summary>
        bool IConditionCheck.Check()
        {
            var ev = GetComponent() as IEvaluator;
            var result = ev != null && ev.Evaluate();

            if (_LogicalCondition.Invert)
                result = !result;

            return result;
        }
    }
}
