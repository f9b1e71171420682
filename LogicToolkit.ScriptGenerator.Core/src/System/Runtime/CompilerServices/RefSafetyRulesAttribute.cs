namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Not intended to be used directly by user code.
    /// </summary>
    [AttributeUsage(AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
    sealed class RefSafetyRulesAttribute : Attribute
    {
        /// <summary>
        /// Not intended to be used directly by user code.
        /// </summary>
        public readonly int Version;
        /// <summary>
        /// Not intended to be used directly by user code.
        /// </summary>
        public RefSafetyRulesAttribute(int version) => Version = version;
    }
}
