using System;
using LogicToolkit;
using UnityEngine;

namespace Game
{
    /// <summary>The example's evaluate component: true on every N-th evaluation (N, 2N, ...), false otherwise.</summary>
    [Serializable]
    public class EveryNthCheck : EvaluateComponent
    {
        [SerializeField]
        private int _N = 3;

        private int _Checks;

        protected override bool OnEvaluate()
        {
            return ++_Checks % _N == 0;
        }
    }
}
