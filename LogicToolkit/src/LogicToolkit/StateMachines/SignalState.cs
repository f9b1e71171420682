namespace LogicToolkit.StateMachines
{
    /// <summary>
    /// State carried by a signal wire; Unset until a signal is sent.
    /// </summary>
    public enum SignalState
    {
        Unset = 0,
        Off = 1,
        On = 2,
    }
}
