/*
 * Exponential easing based on powers of 2.
 */
using System;
using UnityEngine;

namespace LogicToolkit
{
    [Serializable]
    class EaseExpo : EaseBase
    {
        protected override float EaseIn(float t)
        {
            // The formula gives 2^-10, about 0.001, at t = 0, so 0 is returned exactly.
            if (t == 0f)
                return 0f;
            else
                return Mathf.Pow(2f, 10f * t - 10f);
        }

        protected override float EaseOut(float t)
        {
            // Likewise, 1 - 2^-10 at t = 1 is replaced by exactly 1.
            if (t == 1f)
                return 1f;
            else
                return 1f - Mathf.Pow(2f, -10f * t);
        }
    }
}
