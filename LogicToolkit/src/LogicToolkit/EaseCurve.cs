/*
 * Easing taken from a serialized AnimationCurve, so the shape is edited as a curve instead of
 * chosen from a formula; it has no In/Out mode.
 */
using System;
using UnityEngine;

namespace LogicToolkit
{
    [Serializable]
    [IgnoreGenerator]
    class EaseCurve : EasingFunction
    {
        [SerializeField]
        private AnimationCurve _Curve = new(new Keyframe(0, 0), new Keyframe(1, 1));


        public override float Ease(float t)
        {
            return _Curve.Evaluate(t);
        }
    }
}
