/*
 * Quadratic easing.
 */
using System;

namespace LogicToolkit
{
    [Serializable]
    class EaseQuad : EaseBase
    {
        protected override float EaseIn(float t)
        {
            return t * t;
        }
        
        protected override float EaseOut(float t)
        {
            // t * (2 - t) equals 1 - (1 - t)², the mirror of EaseIn; t = 0.5 gives 0.75.
            return t * (2 - t);
        }
    }
}
