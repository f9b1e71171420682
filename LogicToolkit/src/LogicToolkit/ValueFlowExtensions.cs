/*
 * Reads and writes values through the getter and setter interfaces, trying the most specific path
 * first. Reads try a typed getter, then a try-getter, then numeric conversion, then a cast of the
 * boxed object; writes try a typed setter, then a try-setter, then the object setter.
 */
using Core;

namespace LogicToolkit
{
    [IgnoreGenerator]
    public static class ValueFlowExtensions
    {
        public static bool TryGetValueRaw<T>(this IValueGetter valueGetter, out T value)
        {
            if (valueGetter is IValueGetter<T> typedGetter)
            {
                // A typed getter always counts as success.
                value = typedGetter.GetValue();
                return true;
            }

            if (valueGetter is IValueTryGetter tryGetter)
            {
                return tryGetter.TryGetValue(out value);
            }

            value = default;
            return false;
        }

        public static bool TryGetValue<T>(this IValueGetter valueGetter, out T value)
        {
            if (TryGetValueRaw(valueGetter, out value))
            {
                return true;
            }

            if (NumericConversions.TryGetValueAs(valueGetter, out value))
            {
                return true;
            }

            var obj = valueGetter.GetValueObject();
            try
            {
                // A failed cast, including null to a value type, is caught and reported as false
                // with a default value.
                value = (T)obj;
                return true;
            }
            catch
            {
                value = default;
                return false;
            }
        }

        public static bool TrySetValue<T>(this IValueSetter valueSetter, in T value)
        {
            if (valueSetter is IValueSetter<T> typedSetter)
            {
                return typedSetter.SetValue(value);
            }

            if (valueSetter is IValueTrySetter trySetter)
            {
                return trySetter.TrySetValue(value);
            }

            try
            {
                // Any exception from the object setter is reported as false.
                return valueSetter.SetValueObject(value);
            }
            catch
            {
                return false;
            }
        }
    }
}
