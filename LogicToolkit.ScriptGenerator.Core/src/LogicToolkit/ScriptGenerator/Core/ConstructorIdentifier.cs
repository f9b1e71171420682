/*
 * Identifies a constructor by declaring type and parameter list, and serializes it under the XML
 * type name Constructor.
 */
using System.Xml.Serialization;

namespace LogicToolkit.ScriptGenerator.Core;

[XmlType("Constructor")]
public record ConstructorIdentifier : MethodIdentifierBase
{
    public ConstructorIdentifier() { }

    protected ConstructorIdentifier(ConstructorIdentifier original): base(original) { }
}
