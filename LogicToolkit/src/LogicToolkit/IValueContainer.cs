namespace LogicToolkit
{
    /// <summary>
    /// A store that can be both read and written.
    /// </summary>
    [IgnoreGenerator]
    public interface IValueContainer : IValueGetter, IValueSetter
    {
    }

    /// <summary>
    /// A store of a value of type T.
    /// </summary>
    [IgnoreGenerator]
    public interface IValueContainer<T> : IValueContainer, IValueGetter<T>, IValueSetter<T>
    {
    }
}
