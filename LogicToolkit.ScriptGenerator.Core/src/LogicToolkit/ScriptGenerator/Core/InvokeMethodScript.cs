namespace LogicToolkit.ScriptGenerator.Core;

/// <summary>
/// Script entry for invoking a method, with compute settings.
/// </summary>
public class InvokeMethodScript: ComputableScript
{
}
