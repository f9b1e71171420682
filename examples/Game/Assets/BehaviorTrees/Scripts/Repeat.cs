using System;
using LogicToolkit.BehaviorTrees;
using UnityEngine;

namespace Game
{
    /// <summary>The example's loop-check decorator: runs its node Times times, one run per frame.</summary>
    [Serializable]
    public class Repeat : LoopCheckDecorator
    {
        [SerializeField]
        private int _Times = 3;

        private int _Runs;

        protected override void OnActivated()
        {
            base.OnActivated();
            _Runs = 0;
        }

        protected override bool OnNext()
        {
            return ++_Runs < _Times;
        }
    }
}
