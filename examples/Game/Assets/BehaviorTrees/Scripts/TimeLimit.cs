using System;
using LogicToolkit.BehaviorTrees;
using UnityEngine;

namespace Game
{
    /// <summary>
    /// The example's evaluate decorator: holds while less than Seconds of game time have passed since
    /// its node began to be evaluated. With the Self abort flag it stops its running node when the time
    /// is up; inverted (the condition's Invert) with the LowerPriority flag, it lets its branch take
    /// over from a lower-priority one once the time has passed.
    /// </summary>
    [Serializable]
    public class TimeLimit : EvaluateDecorator
    {
        [SerializeField]
        private float _Seconds = 1f;

        private float _StartTime;

        protected override void OnEnterEvaluation()
        {
            _StartTime = Time.time;
        }

        protected override bool OnEvaluate()
        {
            return Time.time - _StartTime < _Seconds;
        }
    }
}
