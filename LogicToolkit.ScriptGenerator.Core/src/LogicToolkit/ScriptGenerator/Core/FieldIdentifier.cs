/*
 * Identifier for fields that adds no data and serializes under the XML type name Field.
 */
using System.Xml.Serialization;

namespace LogicToolkit.ScriptGenerator.Core;

[XmlType("Field")]
public record FieldIdentifier : FieldIdentifierBase
{
    public FieldIdentifier() { }

    protected FieldIdentifier(FieldIdentifier original): base(original) { }
}
