/*
 * Serializable interpolation setting that stores the chosen interpolator type. On first use it
 * fetches the shared instance from InterpolatorRegistry, and it fetches again whenever the stored
 * type changes. When no interpolator can be had, Interpolate returns from unchanged.
 */
using System;
using UnityEngine;

namespace Core
{
    [Serializable]
    [LogicToolkit.IgnoreGenerator]
    sealed class Interpolation<T0>
    {
        /// <summary>
        /// Starts at the registry's default type for T0, which is null when TypeCache finds no
        /// implementation.
        /// </summary>
        [UnityEngine.SerializeField]
        private LogicToolkit.SerializableType _IntarpolatorType = new LogicToolkit.SerializableType(InterpolatorRegistry<T0>.GetDefaultInterpolatorType());
        public const string NameofInterpolatorType = nameof(_IntarpolatorType);

        public T0 Interpolate(T0 from, T0 to, float t)
        {
            // The cached type is compared on every call because the serialized type can change
            // after the first lookup; a stale instance would keep the old behaviour.
            if (_Interpolator == null || _CachedType != _IntarpolatorType.Type)
            {
                _CachedType = _IntarpolatorType.Type;
                _Interpolator = InterpolatorRegistry<T0>.GetInterpolator(_CachedType);
            }
            if (_Interpolator != null)
            {
                return _Interpolator.Interpolate(from, to, t);
            }

            return from;
        }

        private Type _CachedType;
        private LogicToolkit.Interpolator<T0> _Interpolator;
    }
}
