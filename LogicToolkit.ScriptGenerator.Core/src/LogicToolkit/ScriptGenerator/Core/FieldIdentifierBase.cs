/*
 * Abstract shared base of the field and property identifiers, with no members of its own.
 */
namespace LogicToolkit.ScriptGenerator.Core;

public abstract record FieldIdentifierBase: MemberIdentifier
{
    protected FieldIdentifierBase() { }

    protected FieldIdentifierBase(FieldIdentifierBase original): base(original) { }
}
