namespace Controls
{
    /// <summary>
    /// The service that tells the execute panel whether execution is paused.
    /// </summary>
    internal interface IExecutePanel
    {
    }
}
