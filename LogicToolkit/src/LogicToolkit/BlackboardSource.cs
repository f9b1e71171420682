namespace LogicToolkit
{
    /// <summary>
    /// Where a VariableReference looks for its variable.
    /// </summary>
    public enum BlackboardSource
    {
        Root = 0,
        Private = 1,
        Local = 2,
        DataLink = 3,
        External = 4,
    }
}
