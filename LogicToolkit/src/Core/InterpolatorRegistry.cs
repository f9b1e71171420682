/*
 * Per-T0 registry of interpolators. It picks the first Interpolator<T0> implementation that
 * TypeCache lists as the default type. It creates one shared instance per requested type on first
 * request and returns that cached instance afterwards.
 */
using Internal;
using LogicToolkit;
using System;
using System.Collections.Generic;

namespace Core
{
    class InterpolatorRegistry<T0>
    {
        /// <summary>
        /// Static per closed generic type, so each T0 has its own cache; entries are never removed.
        /// </summary>
        private static Dictionary<Type, Interpolator<T0>> interpolators;
        private static readonly Type defaultInterpolatorType;

        static InterpolatorRegistry()
        {
            interpolators = new Dictionary<Type, Interpolator<T0>>();
            var implementations = TypeCache.GetImplementations(typeof(Interpolator<T0>));
            if (implementations.Count > 0)
            {
                // The default is whichever implementation TypeCache lists first for this T0.
                defaultInterpolatorType = implementations[0];
            }
            else
            {
                defaultInterpolatorType = null;
            }
        }

        public static Interpolator<T0> GetInterpolator(Type type)
        {
            if (type == null) return null;

            if (!interpolators.TryGetValue(type, out var interpolator))
            {
                // A type that is not an Interpolator<T0> makes the as-cast yield null, and that
                // null is cached, so later calls return null without creating the type again.
                interpolator = Activator.CreateInstance(type) as Interpolator<T0>;
                interpolators.Add(type, interpolator);
            }
            return interpolator;
        }

        public static Type GetDefaultInterpolatorType()
        {
            return defaultInterpolatorType;
        }
    }
}
