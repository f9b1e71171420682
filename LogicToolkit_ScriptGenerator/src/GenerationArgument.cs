/*
 * Holds one generated argument's backing field, name and declaration text.
 */
namespace LogicToolkit.ScriptGenerator;

public class GenerationArgument
{
    public GenerationField ParameterField;
    public string FieldName;
    public string ArgumentDeclarationStatement;
}
