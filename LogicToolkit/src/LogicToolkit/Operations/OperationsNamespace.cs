namespace LogicToolkit.Operations
{
    /// <summary>
    /// Placeholder: files name this namespace by <c>using</c>, but nothing they use from it is
    /// part of this source.
    /// </summary>
    internal static class OperationsNamespace
    {
    }
}
