/*
 * Predicate deciding whether a given Type is accepted.
 */
using System;

namespace Controls
{
    internal interface ITypeFilter
    {
        bool IsSupported(Type type);
    }
}
