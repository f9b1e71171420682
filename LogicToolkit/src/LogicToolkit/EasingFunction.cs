/*
 * Abstract base for easing functions that map progress t to an eased value through a single Ease
 * method.
 */
using UnityEngine;

namespace LogicToolkit
{
    abstract class EasingFunction : IEasingFunction
    {
        public abstract float Ease(float t);
    }
}
