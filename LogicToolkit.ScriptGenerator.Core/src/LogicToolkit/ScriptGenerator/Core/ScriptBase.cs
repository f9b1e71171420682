using System.Xml.Serialization;
// ReSharper disable InconsistentNaming
// ReSharper disable FieldCanBeMadeReadOnly.Global
// ReSharper disable ConvertToConstant.Global
// ReSharper disable AutoPropertyCanBeMadeGetOnly.Global

namespace LogicToolkit.ScriptGenerator.Core;

/// <summary>
/// Description of one generated script; subclasses add their own data and copy it in CopySubData.
/// </summary>
public abstract class ScriptBase
{

    /// <summary>The default namespace for all generated code</summary>
    public static readonly string DefaultNamespace = "LogicToolkit.GeneratedScripts";
    
    /// <summary>
    /// Stored as the "name" attribute; left null until deserialization or the creator assigns it.
    /// </summary>
    [XmlAttribute("name")]
    public string ScriptName = null!;

    /// <summary>Used to represent this script's previous name, method name, or member name, <br />enabling old code to run this script after being upgraded.
    /// </summary>
    public MovedFromIdentifier? MovedFrom;

    /// <summary>
    /// Left null until assigned; code reading a script assumes it has been set.
    /// </summary>
    public MemberIdentifier Member = null!;

    /// <summary>Copies unique data from the given script into the current script.</summary>
    /// <param name="script">The script to copy data from.</param>
    public virtual void CopySubData(ScriptBase script)
    {
    }
}
