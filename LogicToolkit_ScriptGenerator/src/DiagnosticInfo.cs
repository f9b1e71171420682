/*
 * Each record holds the message arguments for one generator diagnostic but no location. Its Create
 * method builds a Roslyn Diagnostic once a location is supplied. To do that, Create picks one of
 * the shared DiagnosticDescriptors and passes the record's fields as format arguments, in the
 * order that descriptor's message expects.
 */
using Microsoft.CodeAnalysis;

namespace LogicToolkit.ScriptGenerator;

internal abstract record DiagnosticInfo
{
    public abstract Diagnostic Create(Location location);
}

internal record ScriptExceptionDiagnosticInfo(
    string ExceptionMessage
) : DiagnosticInfo
{
    public override Diagnostic Create(Location location) =>
        Diagnostic.Create(DiagnosticDescriptors.ScriptGeneratorExceptionMethod, location, ExceptionMessage);
}

internal record MissingTypeDiagnosticInfo(
    string TypeName
) : DiagnosticInfo
{
    public override Diagnostic Create(Location location) =>
        Diagnostic.Create(DiagnosticDescriptors.MissingTypeDescriptor, location, TypeName);
}

internal record ObsoleteDiagnosticInfo(
    string Name,
    string? Message,
    bool Error
) : DiagnosticInfo
{
    public override Diagnostic Create(Location location)
    {
        // Error is checked before Message, so an error-level obsolete always reports LT_CS0619,
        // passing Message through even when it is null.
        if (Error)
        {
            return Diagnostic.Create(DiagnosticDescriptors.ObsoleteErrorDescriptor, location, Name, Message);
        }
        // Only the warning case reaches here: a non-null message selects the two-argument
        // LT_CS0618 form, and otherwise LT_CS0612 takes just the name.
        if (Message is not null)
        {
            return Diagnostic.Create(DiagnosticDescriptors.ObsoleteWarningMessageDescriptor, location, Name, Message);
        }
        return Diagnostic.Create(DiagnosticDescriptors.ObsoleteWarningDescriptor, location, Name);
    }
}

internal record MovedFromTypeDiagnosticInfo(
    string TypeName,
    string DeclaringTypeShortName
) : DiagnosticInfo
{
    public override Diagnostic Create(Location location) =>
        Diagnostic.Create(DiagnosticDescriptors.MovedFromTypeDescriptor, location, TypeName, DeclaringTypeShortName);
}

internal record MissingConstructorDiagnosticInfo(
    string DeclaringTypeShortName
) : DiagnosticInfo
{
    public override Diagnostic Create(Location location) =>
        Diagnostic.Create(DiagnosticDescriptors.MissingConstructorDescriptor, location, DeclaringTypeShortName);
}

internal record MissingMemberDiagnosticInfo(
    string DeclaringTypeShortName,
    string MemberName
) : DiagnosticInfo
{
    public override Diagnostic Create(Location location) =>
        Diagnostic.Create(DiagnosticDescriptors.MissingMemberDescriptor, location, DeclaringTypeShortName, MemberName);
}

internal record NotAwaitableDiagnosticInfo(
    string DeclaringTypeShortName,
    string MemberName
) : DiagnosticInfo
{
    /// <summary>
    /// Both names are joined into one format argument, so "Foo" and "Run" produce "'Foo.Run' is not
    /// an awaitable method".
    /// </summary>
    public override Diagnostic Create(Location location) =>
        Diagnostic.Create(DiagnosticDescriptors.NotAwaitableMethod, location, DeclaringTypeShortName + "." + MemberName);
}
