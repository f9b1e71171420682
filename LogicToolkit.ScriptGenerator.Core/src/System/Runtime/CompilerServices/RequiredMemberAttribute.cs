namespace System.Runtime.CompilerServices;

//
// Summary:
//     Reserved to be used by the compiler for tracking metadata: marks a type that has
//     required members, and each of those members. netstandard2.0 does not declare it.
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
internal sealed class RequiredMemberAttribute : Attribute
{
}
