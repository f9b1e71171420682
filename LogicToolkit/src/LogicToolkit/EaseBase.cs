/*
 * Base for easing curves that supply an ease-in and an ease-out shape. The serialized mode picks
 * the shape Ease applies, and InOut joins the two at the midpoint.
 */
using UnityEngine;

namespace LogicToolkit
{
    [IgnoreGenerator]
    abstract public class EaseBase : IEasingFunction
    {
        [SerializeField]
        private EasingMode _Mode = EasingMode.In;

        protected abstract float EaseIn(float t);
        protected abstract float EaseOut(float t);


        public float Ease(float t)
        {
            // A mode outside the three handled values falls back to EaseIn.
            switch (_Mode)
            {
                case EasingMode.In: return EaseIn(t);
                case EasingMode.Out: return EaseOut(t);
                case EasingMode.InOut: return EaseInOut(t);
            }
            return EaseIn(t);
        }

        /// <summary>
        /// Each half squeezes a full curve into half the time and half the output: t = 0.25 gives
        /// EaseIn(0.5) * 0.5, and t = 0.75 gives 0.5 + EaseOut(0.5) * 0.5.
        /// </summary>
        protected virtual float EaseInOut(float t)
        {
            if (t < 0.5f)
            {
                return EaseIn(t * 2.0f) * 0.5f;
            }

            return EaseOut((t - 0.5f) * 2.0f) * 0.5f + 0.5f;
        }
    }
}
