/*
 * Runs children in order while each succeeds; the first failure ends it with Failure.
 */
using System;
using Internal;

namespace LogicToolkit.BehaviorTrees
{
    [Serializable]
    [MenuName("Composites/Sequence")]
    [AssetGuid("")]
    internal class Sequence : SequenceBase
    {
        protected override bool ShouldAdvance(bool childSucceeded)
        {
            return childSucceeded;
        }
    }
}
