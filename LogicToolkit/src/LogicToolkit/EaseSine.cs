/*
 * Sinusoidal easing over a quarter of a sine wave.
 */
using System;
using UnityEngine;

namespace LogicToolkit
{
    [Serializable]
    class EaseSine : EaseBase
    {
        protected override float EaseIn(float t)
        {
            // Equals 1 - cos(t * π/2): t = 0 gives sin(-π/2) + 1 = 0, and t = 1 gives 1.
            return Mathf.Sin((t - 1f) * Mathf.PI / 2f) + 1;
        }
        
        protected override float EaseOut(float t)
        {
            return Mathf.Sin(t * Mathf.PI / 2f);
        }

        /// <summary>
        /// Gives the same curve as the base split, (1 - cos(πt)) / 2, in one expression: t = 0, 0.5
        /// and 1 give 0, 0.5 and 1.
        /// </summary>
        protected override float EaseInOut(float t)
        {
            return (Mathf.Sin(Mathf.PI * (t - 0.5f)) + 1) * 0.5f;
        }
    }
}
