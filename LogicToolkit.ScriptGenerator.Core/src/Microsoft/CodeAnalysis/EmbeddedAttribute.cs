namespace Microsoft.CodeAnalysis
{
    /// <summary>
    /// Not intended to be used directly by user code.
    /// </summary>
    sealed class EmbeddedAttribute : System.Attribute
    {
    }
}
