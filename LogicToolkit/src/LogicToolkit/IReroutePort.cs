namespace LogicToolkit
{
    /// <summary>
    /// Marks the port of a reroute node, which is an input and an output at once.
    /// </summary>
    [IgnoreGenerator]
    public interface IReroutePort
    {
    }
}
