/*
 * Identity easing: returns t unchanged, so progress passes through linearly.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace LogicToolkit
{
    [Serializable]
    [IgnoreGenerator]
    class EaseLinear : EasingFunction
    {
        public override float Ease(float t)
        {
            return t;
        }
    }
}
