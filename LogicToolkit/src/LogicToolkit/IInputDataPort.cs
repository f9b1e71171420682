namespace LogicToolkit
{
    /// <summary>
    /// An input that a DataWire tells when the value upstream has changed.
    /// </summary>
    [IgnoreGenerator]
    public interface IInputDataPortBase : IInputPort
    {
        void ValueChanged();
    }

    /// <summary>
    /// A data input; reading it reads the value of the connected output.
    /// </summary>
    [IgnoreGenerator]
    public interface IInputDataPort : IInputDataPortBase, IValueGetter
    {
    }
}
