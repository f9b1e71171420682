/*
 * Circular easing that follows a quarter circle from 0 to 1.
 */
using System;
using UnityEngine;

namespace LogicToolkit
{
    [Serializable]
    class EaseCirc : EaseBase
    {
        protected override float EaseIn(float t)
        {
            // For t outside 0..1, 1 - t * t is negative and Sqrt returns NaN.
            return 1 - Mathf.Sqrt(1 - t * t);
        }

        protected override float EaseOut(float t)
        {
            --t;
            // After the shift, t = 1 gives Sqrt(1) = 1 and t = 0 gives Sqrt(0) = 0.
            return Mathf.Sqrt(1 - t * t);
        }
    }
}
