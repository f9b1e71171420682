namespace LogicToolkit
{
    /// <summary>
    /// Which clock a Timer reads.
    /// </summary>
    public enum TimerType
    {
        Normal = 0,
        Unscaled = 1,
        Fixed = 2,
        FixedUnscaled = 3,
        Realtime = 4,
    }
}
