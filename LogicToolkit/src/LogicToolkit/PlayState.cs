namespace LogicToolkit
{
    /// <summary>
    /// Play state of a player, a graph, a flow or a timer.
    /// </summary>
    public enum PlayState
    {
        Stopped = 0,
        Playing = 1,
        Paused = 2,
        Failed = 3,
    }
}
