namespace System.Diagnostics.CodeAnalysis;

//
// Summary:
//     Reserved to be used by the compiler: marks a constructor that sets all required
//     members (the synthesized record copy constructor carries it). netstandard2.0 does
//     not declare it.
[AttributeUsage(AttributeTargets.Constructor, AllowMultiple = false, Inherited = false)]
internal sealed class SetsRequiredMembersAttribute : Attribute
{
}
