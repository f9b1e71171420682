/*
 * Value record holding one parameter's type name, name and ref kind.
 */
using Microsoft.CodeAnalysis;

namespace LogicToolkit.ScriptGenerator
{
    internal record struct ArgumentInfo(string TypeName, string Name, RefKind RefKind);
}
