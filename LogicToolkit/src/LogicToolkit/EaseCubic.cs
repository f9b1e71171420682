/*
 * Cubic easing with EaseOut as the point mirror of EaseIn: t = 0.5 gives 0.125 in and 0.875 out.
 */
using System;

namespace LogicToolkit
{
    [Serializable]
    class EaseCubic : EaseBase
    {
        protected override float EaseIn(float t)
        {
            return t * t * t;
        }
        
        protected override float EaseOut(float t)
        {
            t = 1 - t;
            return 1 - t * t * t;
        }
    }
}
