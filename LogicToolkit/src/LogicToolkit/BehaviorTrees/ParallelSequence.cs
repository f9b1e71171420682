/*
 * Parallel composite that finishes with Failure once any child fails, and with Success only when
 * every child has succeeded.
 */
using System;
using Internal;

namespace LogicToolkit.BehaviorTrees
{
    [Serializable]
    [MenuName("Composites/Parallel Sequence")]
    [AssetGuid("")]
    internal class ParallelSequence : ParallelCompositeBase
    {
        protected override bool IsDecisive(bool childSucceeded)
        {
            return !childSucceeded;
        }
    }
}
