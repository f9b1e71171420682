/*
 * Identifier for properties that adds no data and serializes under the XML type name Property.
 */
using System.Xml.Serialization;

namespace LogicToolkit.ScriptGenerator.Core;

[XmlType("Property")]
public record PropertyIdentifier : FieldIdentifierBase
{
    public PropertyIdentifier() { }

    protected PropertyIdentifier(PropertyIdentifier original): base(original) { }
}
