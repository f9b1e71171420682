namespace LogicToolkit
{
    /// <summary>
    /// Result of a task: still running, or finished with success or failure.
    /// </summary>
    public enum TaskStatus
    {
        Running = 0,
        Success = 1,
        Failure = 2,
    }
}
