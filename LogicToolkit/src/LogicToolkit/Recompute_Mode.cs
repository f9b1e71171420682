/*
 * Class attributes that carry a RecomputeMode. ComputeNode reads FixedRecomputeModeAttribute from
 * its component's type to override the serialized mode.
 */
using System;

namespace LogicToolkit
{
    [AttributeUsage(AttributeTargets.Class)]
    [IgnoreGenerator]
    public class FixedRecomputeModeAttribute : Attribute
    {
        /// <summary>
        /// Read once per deserialization through AttributeCache.
        /// </summary>
        public readonly RecomputeMode RecomputeMode;

        public FixedRecomputeModeAttribute(RecomputeMode recomputeMode)
        {
            RecomputeMode = recomputeMode;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    [IgnoreGenerator]
    public class DefaultRecomputeModeAttribute : Attribute
    {
        public readonly RecomputeMode RecomputeMode;

        public DefaultRecomputeModeAttribute(RecomputeMode recomputeMode)
        {
            RecomputeMode = recomputeMode;
        }
    }
}
