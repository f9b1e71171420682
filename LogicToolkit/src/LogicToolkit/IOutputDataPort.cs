namespace LogicToolkit
{
    /// <summary>
    /// A data output; writing it notifies the connected data wires.
    /// </summary>
    [IgnoreGenerator]
    public interface IOutputDataPort : IOutputPort, IValueSetter
    {
        /// <summary>
        /// Whether a value has been written to the port.
        /// </summary>
        bool HasValue { get; }
    }
}
