/*
 * Empty ScriptBase subclass that GeneratorFile accepts as an element of Scripts.
 */
namespace LogicToolkit.ScriptGenerator.Core;

public class EventScript : ScriptBase
{
}
