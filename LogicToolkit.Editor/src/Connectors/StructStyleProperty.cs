/*
 * Base for a struct value read by name from a custom USS property. Subclasses implement
 * ResolveFromStyle, reading styleProperty and calling SetNullableValue. GetResolvedValue returns
 * InlineValue if it is set, else the resolved value, else DefaultValue.
 */
using Controls;
using UnityEngine.UIElements;

namespace Connectors
{
    internal abstract class StructStyleProperty<T> : StyleBinding where T : struct
    {
        protected readonly CustomStyleProperty<T> styleProperty;

        public abstract void ResolveFromStyle(ICustomStyle customStyle);

        public T? GetNullableValue() => m_Value;

        protected void SetNullableValue(T? value) => m_Value = value;

        public T GetResolvedValue()
        {
            if (InlineValue.HasValue)
            {
                return InlineValue.Value;
            }

            T? value = GetNullableValue();
            return value.HasValue ? value.Value : DefaultValue;
        }

        private T? m_Value;
        public T DefaultValue;
        public T? InlineValue;

        protected StructStyleProperty(string name)
        {
            styleProperty = new CustomStyleProperty<T>(name);
        }
    }
}
