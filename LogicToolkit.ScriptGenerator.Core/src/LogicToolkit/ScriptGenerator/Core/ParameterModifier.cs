/*
 * Names the parameter modifiers; None, the zero value, is the default.
 */
namespace LogicToolkit.ScriptGenerator.Core;

public enum ParameterModifier
{
    None,
    In,
    Out,
    Ref,
    Params
}
