namespace System.Runtime.CompilerServices;

//
// Summary:
//     Reserved to be used by the compiler for tracking metadata. This class should not
//     be used by developers in source code.
internal sealed class IsExternalInit
{
}
