using System;
using LogicToolkit.BehaviorTrees;

namespace Game
{
    /// <summary>The example's result-change decorator: turns its node's success into failure and back.</summary>
    [Serializable]
    public class Invert : ResultChangeDecorator
    {
        protected override bool OnResult(bool result)
        {
            return !result;
        }
    }
}
