/*
 * Quartic easing; t = 0.5 gives 0.0625 in and 0.9375 out.
 */
using System;

namespace LogicToolkit
{
    [Serializable]
    class EaseQuart : EaseBase
    {
        protected override float EaseIn(float t)
        {
            return t * t * t * t;
        }
        
        protected override float EaseOut(float t)
        {
            t = 1 - t;
            return 1 - t * t * t * t;
        }
    }
}
