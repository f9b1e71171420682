using System.Collections.Generic;

namespace LogicToolkit.ScriptGenerator.Core;

/// <summary>
/// Naming helpers shared by the script generator and the editor, so both show operators and
/// namespaces the same way.
/// </summary>
public static class GeneratorUtility
{
    /// <summary>
    /// Shown in place of an empty namespace, so types in the global namespace still get a menu
    /// segment and a tree group of their own.
    /// </summary>
    private static readonly string globalNamespaceName = "Global";

    /// <summary>
    /// Operator method names whose operator can be written as an expression: one parameter gives a
    /// unary expression ("-a"), two give a binary one ("a - b"). Increment, decrement, true, false
    /// and conversions have no such form and are left out.
    /// </summary>
    private static readonly Dictionary<string, string> operatorTable = new Dictionary<string, string>
    {
        { "op_UnaryPlus", "+" },
        { "op_UnaryNegation", "-" },
        { "op_LogicalNot", "!" },
        { "op_OnesComplement", "~" },
        { "op_Addition", "+" },
        { "op_Subtraction", "-" },
        { "op_Multiply", "*" },
        { "op_Division", "/" },
        { "op_Modulus", "%" },
        { "op_BitwiseAnd", "&" },
        { "op_BitwiseOr", "|" },
        { "op_ExclusiveOr", "^" },
        { "op_LeftShift", "<<" },
        { "op_RightShift", ">>" },
        { "op_Equality", "==" },
        { "op_Inequality", "!=" },
        { "op_LessThan", "<" },
        { "op_GreaterThan", ">" },
        { "op_LessThanOrEqual", "<=" },
        { "op_GreaterThanOrEqual", ">=" },
    };

    /// <summary>
    /// Gets the C# operator symbol of an operator method, e.g. "op_Addition" gives "+".
    /// </summary>
    /// <returns>False, with op null, when the name is not a recognised operator.</returns>
    public static bool TryGetOperator(string methodName, out string op)
    {
        if (methodName != null && operatorTable.TryGetValue(methodName, out op))
        {
            return true;
        }
        op = null!;
        return false;
    }

    /// <summary>
    /// The namespace as shown in menus and tree groups; an empty or null namespace is shown as
    /// "Global".
    /// </summary>
    public static string GetDisplayNamespace(string ns)
    {
        return string.IsNullOrEmpty(ns) ? globalNamespaceName : ns;
    }
}
