namespace LogicToolkit
{
    /// <summary>
    /// Is told when its graph is paused (true) or resumed (false).
    /// </summary>
    [IgnoreGenerator]
    public interface IPauseReceiver
    {
        void OnPause(bool paused);
    }
}
