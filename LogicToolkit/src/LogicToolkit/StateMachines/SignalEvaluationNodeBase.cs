/*
 * Base for signal nodes that a state evaluates and records in OwnerState.
 */
using Internal;

namespace LogicToolkit.StateMachines
{
    [UssClass("signal-evaluation-node")]
    internal abstract class SignalEvaluationNodeBase : ActivatableNode
    {
        internal ExecuteNode OwnerState;

        public abstract bool Evaluate();
    }
}
