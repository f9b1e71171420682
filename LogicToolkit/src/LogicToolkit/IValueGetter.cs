namespace LogicToolkit
{
    /// <summary>
    /// Untyped read access to a value. The typed read goes through <see cref="IValueGetter{T}"/>
    /// or <see cref="IValueTryGetter"/>; ValueFlowExtensions.TryGetValue tries both.
    /// </summary>
    [IgnoreGenerator]
    public interface IValueGetter : IValueBase
    {
        object GetValueObject();

        string GetValueString();
    }

    /// <summary>
    /// Read access to a value of type T.
    /// </summary>
    [IgnoreGenerator]
    public interface IValueGetter<T> : IValueGetter
    {
        T GetValue();
    }

    /// <summary>
    /// Read access for slots whose value type is only known at run time; returns false when the
    /// value cannot be read as T.
    /// </summary>
    [IgnoreGenerator]
    public interface IValueTryGetter : IValueGetter
    {
        bool TryGetValue<T>(out T value);
    }
}
