/*
 * Elastic easing: a sine wave with exponentially shrinking amplitude that oscillates around the
 * target before settling.
 */
using System;
using UnityEngine;

namespace LogicToolkit
{
    [Serializable]
    class EaseElastic : EaseBase
    {
        /// <summary>
        /// With t scaled by 10, the sine completes one cycle every 0.3 of t.
        /// </summary>
        const float PERIOD = 2 * Mathf.PI / 3;

        protected override float EaseIn(float t)
        {
            // t = 0 and t = 1 are returned exactly; at t = 0 the formula would give about -0.0005.
            if(t==0)
                return 0;
            if (t == 1f)
                return 1f;
            else
                return -Mathf.Pow(2f, 10f * t - 10f) * Mathf.Sin((t * 10f - 10.75f) * PERIOD);
        }

        protected override float EaseOut(float t)
        {
            // At t = 1 the formula would give about 1.0005, so the end is returned as exactly 1.
            if (t == 0f)
                return 0f;
            if (t == 1f)
                return 1f;
            else
                return Mathf.Pow(2f, -10f * t) * Mathf.Sin((t * 10f - 0.75f) * PERIOD) + 1f;
        }
    }
}
