/*
 * Parallel composite that finishes with Success once any child succeeds, and with Failure once
 * every child has failed.
 */
using System;
using Internal;

namespace LogicToolkit.BehaviorTrees
{
    [Serializable]
    [MenuName("Composites/Parallel Selector")]
    [AssetGuid("")]
    internal class ParallelSelector : ParallelCompositeBase
    {
        protected override bool IsDecisive(bool childSucceeded)
        {
            return childSucceeded;
        }
    }
}
