using System.ComponentModel;
using System.Xml.Serialization;

namespace LogicToolkit.ScriptGenerator.Core;

/// <summary>A class that wraps around a <see cref="Type"/> class in case the Type doesn't exist in the assembly.</summary>
[XmlType("Type")]
public record TypeIdentifier
{
    /// <summary>The name of the type, with spaces removed and certain character substitutes,
    /// <br />and in the case of Interfaces and Abstract classes, the "I" or "Abstract" prefixes are removed.
    /// <br /><br />e.g. <br />"string" -> "String"
    /// <br />"Int32" -> "Int"
    /// <br />"IReadOnlyList`1" -> "ReadOnlyList`1"
    /// </summary>
    public required string TypeName { get; init; }

    /// <summary>The namespace this class resides in.</summary>
    public required string Namespace { get; init; }

    /// <summary>The assembly the namespace &amp; class reside in.</summary>
    public required string AssemblyName { get; init; }

    /// <summary>Whether the class is a value type (e.g. Int).</summary>
    [XmlAttribute("valueType")]
    [DefaultValue(false)]
    public bool IsValueType { get; init; }

    /// <summary>Whether the class functions without needing to be instantiated (a static field or class).</summary>
    [DefaultValue(false)]
    [XmlAttribute("static")]
    public bool IsStatic { get; init; }

    /// <summary>A combination of the namespace, with periods, and the type name without special characters.</summary>
    /// <example>"LogicToolkit.GeneratedScripts.Between`1"</example>
    public string FullName => string.IsNullOrEmpty(Namespace) ? TypeName : Namespace + "." + TypeName;

    /// <inheritdoc />
    public override string ToString() => FullName + ", " + AssemblyName;
}
