/*
 * Holds one enum value read by name from a custom USS property. ResolveFromStyle parses the
 * style's text, or stores no value when the property is absent or the text fails to parse.
 * GetResolvedValue then returns InlineValue if it is set, else the parsed value, else
 * DefaultValue.
 */
using System;
using Controls;
using UnityEngine.UIElements;

namespace Connectors
{
    internal class EnumStyleProperty<T> : StyleBinding where T : struct, Enum
    {
        private readonly CustomStyleProperty<string> m_StyleProperty;

        public T? GetNullableValue() => m_Value;

        private void SetNullableValue(T? value) => m_Value = value;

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

        public EnumStyleProperty(string name)
        {
            m_StyleProperty = new CustomStyleProperty<string>(name);
        }

        public void ResolveFromStyle(ICustomStyle customStyle)
        {
            if (customStyle.TryGetValue(m_StyleProperty, out string text))
            {
                try
                {
                    // Parsing ignores case, so "left" and "Left" give the same member. An unknown
                    // name throws, and the catch turns that into no value.
                    SetNullableValue(Enum.Parse<T>(text, true));
                }
                catch
                {
                    SetNullableValue(null);
                }
            }
            else
            {
                SetNullableValue(null);
            }
        }
    }
}
