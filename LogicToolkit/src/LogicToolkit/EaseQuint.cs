/*
 * Quintic easing, the steepest of the power curves here; t = 0.5 gives 0.03125 in and 0.96875 out.
 */
using System;
using UnityEngine;

namespace LogicToolkit
{
    [Serializable]
    class EaseQuint : EaseBase
    {
        protected override float EaseIn(float t)
        {
            return t * t * t * t * t;
        }
        
        protected override float EaseOut(float t)
        {
            t = 1 - t;
            return 1 - t * t * t * t * t;
        }
    }
}
