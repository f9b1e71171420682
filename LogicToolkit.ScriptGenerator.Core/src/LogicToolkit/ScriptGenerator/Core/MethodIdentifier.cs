/*
 * Identifies a method by adding two things to the inherited type, name and parameters: a
 * special-name flag, written as an attribute only when it is true, and a return description.
 */
using System.ComponentModel;
using System.Xml.Serialization;

namespace LogicToolkit.ScriptGenerator.Core;

[XmlType("Method")]
public record MethodIdentifier : MethodIdentifierBase
{
    [XmlAttribute("specialName"), DefaultValue(false)] 
    public bool IsSpecialName { get; init; }
    public ReturnIdentifier Return { get; init; }

    public MethodIdentifier() { }
    
    protected MethodIdentifier(MethodIdentifier original): base(original)
    { 
        IsSpecialName = original.IsSpecialName;
        Return = original.Return;
    }
}
