namespace LogicToolkit
{
    /// <summary>
    /// Marks an object that holds a blackboard.
    /// </summary>
    [IgnoreGenerator]
    public interface IBlackboardHost
    {
    }
}
