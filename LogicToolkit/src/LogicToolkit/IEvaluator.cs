namespace LogicToolkit
{
    /// <summary>
    /// A boolean condition.
    /// </summary>
    [IgnoreGenerator]
    public interface IEvaluator
    {
        bool Evaluate();
    }
}
