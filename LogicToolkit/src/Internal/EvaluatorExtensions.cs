/*
 * Runs a list of operation evaluators through a ConditionChain, stopping as soon as the chain
 * signals it. TryEvaluateAll first checks each item with an optional validity callback and reports
 * failure instead of a result when one fails.
 */
using Core;
using LogicToolkit;
using UnityEngine;

namespace Internal
{
    [IgnoreGenerator]
    internal static class EvaluatorExtensions
    {
        public static bool TryEvaluateAll<T0>(this System.Collections.Generic.IList<T0> list, out bool result, System.Func<T0, bool> validityCheck) where T0 : IOperationEvaluator
        {
            ConditionChain calculator = new ConditionChain();

            for (int i = 0; i < list.Count; i++) 
            {
                var condition = list[i];
                // A null callback skips validation; items after the point where the chain stops
                // are never checked.
                if (validityCheck != null && !validityCheck(condition))
                {
                    // Items before the failing one have already been evaluated, with any side
                    // effects of that.
                    result = false;
                    return false;
                }
                if (calculator.Accumulate(condition))
                    break;
            }
            // An empty list yields false, the chain's initial result, and still returns true.
            result = calculator.Result;
            return true;
        }
        public static bool EvaluateAll<T0>(this System.Collections.Generic.IList<T0> list) where T0 : IOperationEvaluator
        {
            ConditionChain calculator = new ConditionChain();

            for (int i = 0; i < list.Count; i++) 
            {
                var condition = list[i];
                if (calculator.Accumulate(condition))
                    break;
            }
            // Same folding without validation; an empty list gives false.
            return calculator.Result;
        }
    }
}
