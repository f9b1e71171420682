using UnityEditor;

namespace Metadata
{
    /// <summary>
    /// Wraps a serialized property; the value is read through Value3 and written through Value2.
    /// </summary>
    internal interface IValueProperty<T>
    {
        SerializedProperty Property2();
        T Value3();
        void Value2(T value);
    }
}
