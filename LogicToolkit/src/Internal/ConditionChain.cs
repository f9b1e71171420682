/*
 * Folds a sequence of evaluators into one boolean, left to right, joining each later item to the
 * running result with that item's LogicalOperation; the first item's operator is ignored.
 * Accumulate returns true only when an Or item meets an already true result, which callers treat
 * as the signal to stop.
 */
using Core;
using LogicToolkit;

namespace Internal
{
    [IgnoreGenerator]
    internal struct ConditionChain
    {
        private bool _HasStarted;
        private bool _Result;
        private bool _Blocked;

        public bool HasStarted => _HasStarted;
        public bool Result => _Result;

        public bool Accumulate(IOperationEvaluator evaluator)
        {
            // Evaluate runs before the operator is checked, so every item reached is evaluated,
            // even one whose value is then discarded.
            bool value = evaluator.Evaluate();
            if (!_HasStarted)
            {
                _HasStarted = true;
                _Result = value;
            }
            else
            {
                // Any operator other than And or Or leaves the running result unchanged.
                switch (evaluator.Check())
                {
                    // Once an And meets a false running result the chain is blocked, and later And
                    // items leave the result false until an Or clears the block.
                    case LogicalOperation.And:
                        if (!_Result)
                            _Blocked = true;
                        if (_Blocked)
                            return false;
                        _Result &= value;
                        break;
                    // Example: true And false gives false; a following Or with true gives true; a
                    // further Or item then returns true at once, stopping the caller before later
                    // items.
                    case LogicalOperation.Or:
                        _Blocked = false;
                        if (_Result)
                            return true;
                        _Result |= value;
                        break;
                }
            }

            return false;
        }
    }
}
