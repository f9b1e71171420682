namespace LogicToolkit.ScriptGenerator.Core;

/// <summary>
/// Script entry for reading a property, with compute settings.
/// </summary>
public class GetPropertyScript : ComputableScript
{
}
