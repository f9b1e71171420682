using System;

namespace LogicToolkit
{
    /// <summary>
    /// Untyped write access to a value. Each setter returns whether the value was set (changed).
    /// </summary>
    [IgnoreGenerator]
    public interface IValueSetter : IValueBase
    {
        bool IsAssignableFrom(Type type);

        bool SetValueObject(object value);

        bool SetValue(IValueGetter valueGetter);

        bool SetDefault();
    }

    /// <summary>
    /// Write access to a value of type T.
    /// </summary>
    [IgnoreGenerator]
    public interface IValueSetter<T> : IValueSetter
    {
        bool SetValue(in T value);
    }

    /// <summary>
    /// Write access for slots whose value type is only known at run time.
    /// </summary>
    [IgnoreGenerator]
    public interface IValueTrySetter : IValueSetter
    {
        bool TrySetValue<T>(in T value);
    }
}
