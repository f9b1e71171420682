namespace ComponentTypes
{
    /// <summary>
    /// Base of the services that report whether execution is paused; bound through
    /// Ioc&lt;IExecutePanel&gt; when the editor loads.
    /// </summary>
    internal abstract class PauseStatus : Controls.IExecutePanel
    {
    }
}
