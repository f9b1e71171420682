using Microsoft.CodeAnalysis;

namespace LogicToolkit.ScriptGenerator;

/// <summary>
/// Central set of descriptors the generator reports; ids must stay unique because editors and
/// suppressions key on them.
/// </summary>
internal static class DiagnosticDescriptors
{
    /// <summary>
    /// Title and category are shared so every diagnostic from this generator groups under one
    /// heading.
    /// </summary>
    private const string Title = "LogicToolkit Script Generator";
    private const string Category = "LogicToolkit Script Generator";

    /// <summary>
    /// The {0} slot receives the exception message, so a generator crash surfaces as a build error
    /// instead of silently producing no script.
    /// </summary>
    public static readonly DiagnosticDescriptor ScriptGeneratorExceptionMethod = new("LT0001", Title, "An exception was thrown when generating the script : {0}", Category, DiagnosticSeverity.Error, true);
    /// <summary>
    /// {0} is the old type name and {1} the declaring type it now resolves to; this is a warning,
    /// so generation continues.
    /// </summary>
    public static readonly DiagnosticDescriptor MovedFromTypeDescriptor = new("LT0002", Title, "The type '{0}' was moved to '{1}' by MovedFromAttribute", Category, DiagnosticSeverity.Warning, true);
    /// <summary>
    /// {0} is expected as "Type.Member", joined by the caller before formatting.
    /// </summary>
    public static readonly DiagnosticDescriptor NotAwaitableMethod = new("LT0003", Title, "'{0}' is not an awaitable method", Category, DiagnosticSeverity.Error, true);

    // The ids are in a similar format to those in the compiler:
    // CS0246:
    // ERR_SingleTypeNameNotFound=The type or namespace name '{0}' could not be found (are you missing a using directive or an assembly reference?)
    public static readonly DiagnosticDescriptor MissingTypeDescriptor = new("LT_CS0246", Title, "The type name '{0}' could not be found", Category, DiagnosticSeverity.Error, true);


    // CS1061:
    // ERR_NoSuchMember=The type '{0}' does not contain a definition for '{1}' and {2}
    // CS1061 can separately contain "(are you missing a using directive or an assembly reference?)" if the type is not found.
    public static readonly DiagnosticDescriptor MissingMemberDescriptor = new("LT_CS1061", Title, "'{0}' does not contain a definition for '{1}'", Category, DiagnosticSeverity.Error, true);

    // CS1729:
    // ERR_BadCtorArgCount=The type '{0}' does not contain a constructor that takes {1} arguments
    public static readonly DiagnosticDescriptor MissingConstructorDescriptor = new("LT_CS1729", Title, "'{0}' does not contain a constructor", Category, DiagnosticSeverity.Error, true);

    // CS0612:
    // ERR_DeprecatedSymbol=The type is obsolete. {0}"
    public static readonly DiagnosticDescriptor ObsoleteWarningDescriptor = new("LT_CS0612", Title, "'{0}' is obsolete", Category, DiagnosticSeverity.Warning, true);

    // CS0618:
    // WRN_DeprecatedSymbolStr=The type is obsolete. {0}
    public static readonly DiagnosticDescriptor ObsoleteWarningMessageDescriptor = new("LT_CS0618", Title, "'{0}' is obsolete: '{1}'", Category, DiagnosticSeverity.Warning, true);

    // CS0619:
    // ERR_DeprecatedSymbolStr=The type is obsolete. {0}
    public static readonly DiagnosticDescriptor ObsoleteErrorDescriptor = new("LT_CS0619", Title, "'{0}' is obsolete: '{1}'", Category, DiagnosticSeverity.Error, true);
}
