/*
 * Builds name strings for Roslyn type symbols and answers simple type questions. The three name
 * methods share one pattern. An array rank suffix is built first and the element type's metadata
 * name is prepended. Containing symbols are then prepended one by one, joined with '+' for types
 * and '.' for namespaces, stopping at the global namespace.
 */
using System.Text;
using Microsoft.CodeAnalysis;

namespace LogicToolkit.ScriptGenerator;

internal static class RoslynExtensions
{
    public static string GetTypeName(this ITypeSymbol symbol)
    {
        if (symbol == null || IsRootNamespace(symbol))
            return "";

        StringBuilder sb = new StringBuilder();
        // Rank 1 gives "[]" and rank 3 gives "[,,]": one comma for each rank beyond the first.
        var arrayType = symbol as IArrayTypeSymbol;
        if (arrayType != null)
        {
            sb.Append("[");
            for (int i = 0; i < arrayType.Rank - 1; ++i)
                sb.Append(",");
            sb.Append("]");
            symbol = arrayType.ElementType;
        }

        sb.Insert(0, symbol.MetadataName);
        ISymbol s = symbol.ContainingSymbol;
        // Only containing types are walked, so the namespace is left out; a type Inner nested in
        // Outer gives "Outer+Inner".
        while (s is ITypeSymbol)
        {
            sb.Insert(0, '+');
            sb.Insert(0, s.OriginalDefinition.ToDisplayString(SymbolDisplayFormat.MinimallyQualifiedFormat));
            s = s.ContainingSymbol;
        }

        return sb.ToString();
    }

    public static string GetNamespace(this ITypeSymbol symbol)
    {
        if (symbol == null || IsRootNamespace(symbol))
            return "";

        StringBuilder sb = new StringBuilder();
        var arrayType = symbol as IArrayTypeSymbol;
        if (arrayType != null)
            symbol = arrayType.ElementType;

        ISymbol s = symbol.ContainingNamespace;
        // For example, a type in namespace A.B gives "A.B", and a type in the global namespace
        // gives an empty string.
        while (s != null && !IsRootNamespace(s))
        {
            if (sb.Length != 0)
                sb.Insert(0, '.');
            sb.Insert(0, s.OriginalDefinition.ToDisplayString(SymbolDisplayFormat.MinimallyQualifiedFormat));
            s = s.ContainingSymbol;
        }

        return sb.ToString();
    }

    public static string GetFullName(this ITypeSymbol symbol)
    {
        if (symbol == null || IsRootNamespace(symbol))
            return "";

        StringBuilder sb = new StringBuilder();
        var arrayType = symbol as IArrayTypeSymbol;
        if (arrayType != null)
        {
            sb.Append("[");
            for (int i = 0; i < arrayType.Rank - 1; ++i)
                sb.Append(",");
            sb.Append("]");
            symbol = arrayType.ElementType;
        }

        sb.Insert(0, symbol.MetadataName);
        ISymbol s = symbol.ContainingSymbol;
        // For example, Inner nested in Outer in namespace N gives "N.Outer+Inner".
        while (s != null && !IsRootNamespace(s))
        {
            if (s is ITypeSymbol)
                sb.Insert(0, '+');
            else
                sb.Insert(0, '.');
            sb.Insert(0, s.OriginalDefinition.ToDisplayString(SymbolDisplayFormat.MinimallyQualifiedFormat));
            s = s.ContainingSymbol;
        }

        return sb.ToString();
    }

    static bool IsRootNamespace(ISymbol symbol)
    {
        var namespaceSymbol = symbol as INamespaceSymbol;
        // True only for the global namespace, which every name walk treats as its stopping point.
        return namespaceSymbol is { IsGlobalNamespace: true };
    }

    public static bool IsAssignableFrom(this ITypeSymbol baseType, ITypeSymbol type)
    {
        // Walks type itself and its base class chain first. It then compares only the interfaces
        // listed directly on type, not those reached through base classes or other interfaces.
        ITypeSymbol? t = type;
        while (t != null)
        {
            if (SymbolEqualityComparer.Default.Equals(t, baseType)) return true;
            t = t.BaseType;
        }

        foreach (var intf in type.Interfaces)
        {
            if (SymbolEqualityComparer.Default.Equals(intf, baseType)) return true;
        }

        return false;
    }

    public static bool IsBoolean(this ITypeSymbol type)
    {
        return type != null && type.SpecialType == SpecialType.System_Boolean;
    }
}
