using System;

namespace Core
{
    /// <summary>
    /// Marks a generic type parameter (as in EnumHelper.CombineFlags). Nothing reads it.
    /// </summary>
    [AttributeUsage(AttributeTargets.GenericParameter)]
    internal sealed class LabelAttribute : Attribute
    {
    }
}
