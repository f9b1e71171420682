/*
 * Tests a value for null in a way that also counts destroyed Unity objects as null, and formats
 * values with fallback text for null.
 */
namespace Core;

using UnityEngine;

internal static class NullHelper<T0>
{
    public static bool IsNull(T0 value)
    {
        bool t;
        // Value types can never be null, so they return false without any cast.
        if (!NullHelper<T0>.IsValueType)
        {
            UnityEngine.Object? unityObject = value as UnityEngine.Object;
            // True when the value is a Unity object whose overloaded == reports null while the
            // reference is still live, or when the reference itself is null.
            t = !((object?)unityObject == null || !(unityObject == null)) || (object?)value == null;
        }
        else t = false;
        return t;
    }

    public static string ToStringOrNull(T0 value, string nullText = "null") => NullHelper<T0>.IsNull(value) ? nullText : value!.ToString();

    public static readonly bool IsValueType = typeof(T0).IsValueType;
}
