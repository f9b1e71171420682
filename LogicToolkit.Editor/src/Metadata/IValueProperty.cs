using UnityEditor;

namespace Metadata
{
    /// <summary>
    /// Wraps a serialized property; the value is read through GetValue and written through SetValue.
    /// </summary>
    internal interface IValueProperty<T>
    {
        SerializedProperty GetProperty();
        T GetValue();
        void SetValue(T value);
    }
}
