/*
 * Holds a Unity object read by name from a custom USS property. ResolveFromStyle stores the
 * style's value, or the default null when the property is absent. GetResolvedValue returns
 * OverrideValue, else that value, else FallbackValue.
 */
using Controls;
using UnityEngine.UIElements;

namespace Connectors
{
    internal class ObjectStyleProperty<T> : StyleBinding where T : UnityEngine.Object
    {
        private readonly CustomStyleProperty<T> m_StyleProperty;

        public T GetValue() => m_Value;

        protected void SetValue(T value) => m_Value = value;

        public T GetResolvedValue()
        {
            return OverrideValue ?? GetValue() ?? FallbackValue;
        }

        private T m_Value;
        public T FallbackValue;
        public T OverrideValue;

        public ObjectStyleProperty(string name)
        {
            m_StyleProperty = new CustomStyleProperty<T>(name);
        }

        public void ResolveFromStyle(ICustomStyle customStyle)
        {
            if (customStyle.TryGetValue(m_StyleProperty, out T value))
            {
                SetValue(value);
            }
            else
            {
                // Clearing on a miss stops a value from an earlier style surviving a restyle that
                // no longer sets it.
                SetValue(default);
            }
        }
    }
}
