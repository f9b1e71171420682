namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// If this class is missing, the compiler can't handle init properties and records...
    /// </summary>
    internal sealed class IsExternalInit
    {
    }
}
