namespace LogicToolkit
{
    /// <summary>
    /// Comparison applied by CompareUtility.Compare.
    /// </summary>
    public enum ComparisonOp
    {
        Equals = 0,
        NotEquals = 1,
        GreaterThan = 2,
        GreaterThanOrEqual = 3,
        LessThan = 4,
        LessThanOrEqual = 5,
    }
}
