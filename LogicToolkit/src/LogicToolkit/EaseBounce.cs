/*
 * Bounce easing built from four parabola arcs in EaseOut, with EaseIn as its mirror.
 */
using System;

namespace LogicToolkit
{
    [Serializable]
    class EaseBounce : EaseBase
    {
        protected override float EaseIn(float t)
        {
            // Mirroring through 1 - t and 1 - value moves the bounces to the start of the motion.
            return 1f - EaseOut(1f - t);
        }
        
        protected override float EaseOut(float t)
        {
            // 7.5625 is 2.75 squared, so the first arc reaches exactly 1 at t = 1/2.75.
            if (t < 1f / 2.75f)
            {
                return 7.5625f * t * t;
            }
            
            if (t < 2f / 2.75f)
            {
                // Each later arc is centred between two breakpoints, and its lowest point sits
                // closer to 1 each time (0.75, 0.9375, 0.984375), giving smaller bounces.
                t -= 1.5f / 2.75f;
                return 7.5625f * t * t + 0.75f;
            }
            
            if (t < 2.5f / 2.75f)
            {
                t -= 2.25f / 2.75f;
                return 7.5625f * t * t + 0.9375f;
            }
            
            t -= 2.625f / 2.75f;
            return 7.5625f * t * t + 0.984375f;
        }
    }
}
