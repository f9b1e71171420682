/*
 * Three recompute modes; Auto, the zero value, is the default.
 */
namespace LogicToolkit.ScriptGenerator.Core;

public enum RecomputeModeSettings
{
    Auto,
    Default,
    Fixed
}
