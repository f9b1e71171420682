/*
 * Describes a return value as a required type plus by-ref and read-only flags; XmlSerializer omits
 * either flag while it is false.
 */
using System.ComponentModel;
using System.Xml.Serialization;

namespace LogicToolkit.ScriptGenerator.Core;

[XmlType("Return")]
public record ReturnIdentifier
{
    public required TypeIdentifier ReturnType { get; init; }

    [DefaultValue(false)]
    public bool IsByRef { get; init; }

    [DefaultValue(false)]
    public bool IsReadOnly { get; init; }
}
