/*
 * Declares small shared types: the MethodType and TypeKind enums, and TypeData, a record struct
 * holding an assembly name, a namespace and a type name.
 */
using System.Collections.Immutable;
using LogicToolkit.ScriptGenerator;
using LogicToolkit.ScriptGenerator.Core;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Emit;

namespace LogicToolkit.ScriptGenerator
{
    internal enum MethodType
    {
        None = 0,
        Normal = 1,
        Constructor = 2,
        Operator = 3,
    }

    internal record struct TypeData(string AssemblyName, string Namespace, string TypeName);

    public enum TypeKind
    {
        Normal = 0,
        GameObject = 1,
        Component = 2,
        SystemType = 3,
        Quaternion = 4,
    }
}
