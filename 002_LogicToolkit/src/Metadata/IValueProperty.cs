using UnityEditor;

namespace Metadata
{
    /// <summary>
    /// Wraps a serialized property; the value is read through Value3 and written through Value2.
    /// </summary>
    internal interface IValueProperty<T>
    {
        SerializedProperty Property2 { get; }
        T Value3 { get; }
        T Value2 { set; }
    }
}
