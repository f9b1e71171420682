namespace LogicToolkit.ScriptGenerator.Core;

/// <seealso cref="ComputableScript"/>
public class SetPropertyScript : ComputableScript
{
    
}
