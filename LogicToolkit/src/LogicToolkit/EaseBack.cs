/*
 * Cubic ease that overshoots: EaseIn dips below 0 before rising to 1, and EaseOut mirrors it by
 * passing above 1 before settling.
 */
using System;
using UnityEngine;

namespace LogicToolkit
{
    [Serializable]
    class EaseBack : EaseBase
    {
        const float OVERSHOOT = 1.70158f;
        const float OVERSHOOT_PLUS_1 = OVERSHOOT + 1;

        protected override float EaseIn(float t)
        {
            // At the ends, t = 0 gives 0 and t = 1 gives 2.70158 - 1.70158 = 1.
            return OVERSHOOT_PLUS_1 * t * t * t - OVERSHOOT * t * t;
        }

        protected override float EaseOut(float t)
        {
            // Shifting t down by 1 mirrors EaseIn: t = 0 becomes -1, giving 1 - 2.70158 + 1.70158
            // = 0.
            --t;
            return 1 + OVERSHOOT_PLUS_1 * t * t * t + OVERSHOOT * t * t;
        }
    }
}
