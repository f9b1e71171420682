/*
 * Defines an internal nullable-annotation attribute holding flag bytes. It can be applied once per
 * target and is not inherited, on classes, fields, parameters, properties and similar targets.
 */
namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Not intended to be used directly by user code.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Event | AttributeTargets.Field | AttributeTargets.GenericParameter | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.ReturnValue, AllowMultiple = false, Inherited = false)]
    sealed class NullableAttribute : Attribute
    {
        public readonly byte[] NullableFlags;

        /// <summary>
        /// Wraps a lone flag in a one-element array, so NullableFlags has the same shape whichever
        /// constructor is used.
        /// </summary>
        public NullableAttribute(byte value) => NullableFlags = new byte[] { value };

        public NullableAttribute(byte[] value) => NullableFlags = value;
    }
}
