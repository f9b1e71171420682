/*
 * Member identifier for events that adds no data and serializes under the XML type name Event.
 */
using System.Xml.Serialization;

namespace LogicToolkit.ScriptGenerator.Core;

[XmlType("Event")]
public record EventIdentifier: MemberIdentifier
{
    public EventIdentifier() { }

    protected EventIdentifier(EventIdentifier original): base(original) { }
}
