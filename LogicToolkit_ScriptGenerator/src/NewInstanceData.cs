/*
 * Holds the recompute settings and parameters for generating new-instance scripts.
 */
using Microsoft.CodeAnalysis;

namespace LogicToolkit.ScriptGenerator;

internal record struct NewInstanceData(
    string RecomputeModeAttribute,
    bool DontUseCompute,
    ParameterInfo[] Parameters
);
