namespace LogicToolkit
{
    /// <summary>
    /// How a condition's result is combined with the results before it.
    /// </summary>
    public enum LogicalOperation
    {
        And = 0,
        Or = 1,
    }
}
