/*
 * Adds a parameter list to a member's identity and redefines equality so that parameters are
 * compared element by element, not by array reference.
 */
using System.Linq;

namespace LogicToolkit.ScriptGenerator.Core;

public record MethodIdentifierBase : MemberIdentifier
{
    public ParameterIdentifier[] Parameters { get; init; }

    public virtual bool Equals(MethodIdentifierBase other)
    {
        if (!base.Equals(other))
        {
            return false;
        }
        return Parameters.SequenceEqual(other.Parameters);
    }

    public override int GetHashCode()
    {
        unchecked
        {
            var hash = base.GetHashCode();
            // The hash mixes in the length and then each element in order, and unchecked lets
            // overflow wrap. For example, a base hash h with one parameter p gives
            // (h*31+1)*31+hash(p).
            hash = hash * 31 + Parameters.Length;
            foreach (var param in Parameters)
            {
                hash = hash * 31 + (param != null ? param.GetHashCode() : 0);
            }
            return hash;
        }
    }

    public MethodIdentifierBase() { }
    
    protected MethodIdentifierBase(MethodIdentifierBase original): base(original)
    {
        Parameters = original.Parameters;
    }
}
