// ReSharper disable InconsistentNaming
// ReSharper disable SuggestBaseTypeForParameterInConstructor
namespace LogicToolkit.ScriptGenerator.Core;

/// <seealso cref="ScriptBase"/>
public class TweenScript : ScriptBase
{
    
}
