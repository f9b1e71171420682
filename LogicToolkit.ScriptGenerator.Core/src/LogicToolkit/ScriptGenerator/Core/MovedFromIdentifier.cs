/*
 * Record holding a type name, a namespace and an assembly name. Its copy constructor carries all
 * three values over for with-expressions.
 */
using System.Xml.Serialization;

namespace LogicToolkit.ScriptGenerator.Core;

public record MovedFromIdentifier
{
    public string TypeName { get; init; }
    public string Namespace { get; init; }
    public string AssemblyName { get; init; }

    public MovedFromIdentifier() { }
    
    protected MovedFromIdentifier(MovedFromIdentifier original)
    {
        TypeName = original.TypeName;
        Namespace = original.Namespace;
        AssemblyName = original.AssemblyName;
    }
}
