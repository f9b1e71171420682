namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Not intended to be used directly by user code.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Delegate | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Struct, AllowMultiple = false, Inherited = false)]
    sealed class NullableContextAttribute : Attribute
    {
        /// <summary>
        /// Not intended to be used directly by user code.
        /// </summary>
        public readonly byte Flag;
        /// <summary>
        /// Not intended to be used directly by user code.
        /// </summary>
        public NullableContextAttribute(byte value) => Flag = value;
    }
}
