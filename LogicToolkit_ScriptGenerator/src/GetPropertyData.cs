/*
 * Getter settings: recompute attribute text, compute opt-out, output type.
 */
namespace LogicToolkit.ScriptGenerator
{
    internal record struct GetPropertyData(string RecomputeModeAttribute, bool DontUseCompute, string OutputTypeName);
}
