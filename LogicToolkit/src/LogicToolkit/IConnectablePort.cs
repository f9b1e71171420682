namespace LogicToolkit
{
    /// <summary>
    /// An output that a transition chain passes through (ExecuteNode.RunTransitionChain).
    /// </summary>
    [IgnoreGenerator]
    public interface IConnectablePort : IOutputPort
    {
    }

    /// <summary>
    /// An input whose connected signal wires give its signal state (SignalStates.GetSignalState).
    /// </summary>
    [IgnoreGenerator]
    public interface IConnectablePort2 : IInputPort
    {
    }
}
