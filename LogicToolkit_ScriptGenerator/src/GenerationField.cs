/*
 * Describes one field to emit into generated source.
 */
namespace LogicToolkit.ScriptGenerator;

public class GenerationField
{
    public string TypeName;
    public string FieldTypeName;
    public string FieldName;
    public string DefaultValue;
    /// <summary>
    /// For example, "int", "count" and "5" give "private int count = 5;", while a null or empty
    /// DefaultValue drops the initializer.
    /// </summary>
    public string DeclarationStatement { get => $"private {FieldTypeName} {FieldName}{(!string.IsNullOrEmpty(DefaultValue) ? " = " + DefaultValue : "")};"; }
    public bool IsSerializeField = true;
    public bool IsFieldPlacementBottom = false;
}
