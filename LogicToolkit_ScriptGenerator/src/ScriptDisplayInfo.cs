/*
 * Formats the names under which a generated component is shown. The display name is the prefix,
 * type and member. The menu name is a slash-separated path of assembly, namespace, type and
 * member, with an optional parameter list.
 */
using System.Text;
using LogicToolkit.ScriptGenerator.Core;

namespace LogicToolkit.ScriptGenerator;

internal record struct ScriptDisplayInfo(
    string Prefix, string AssemblyName, string Namespace, string TypeName,
    MethodType MethodType, string MemberName, bool IsExtensionMethod)
{
    void AppendMemberName(StringBuilder sb, bool isMenu)
    {
        sb.Append(Prefix);
        // For example, a constructor of Point gives the prefix plus "new Point", and a method Dot
        // on Vector gives the prefix plus "Vector.Dot".
        if (MethodType == MethodType.Constructor)
        {
            sb.Append("new ");
            sb.Append(TypeName);
        }
        else if (MethodType == MethodType.Operator)
        {
            sb.Append(TypeName);
            sb.Append(".operator ");
            var opName = MemberName;
            // The menu path uses '/' as its separator, so a slash in an operator name is escaped
            // in menu names only.
            if (isMenu)
                opName = opName.Replace("/", "%2f");
            sb.Append(opName);
        }
        else
        {
            sb.Append(TypeName);
            sb.Append(".");
            sb.Append(MemberName);
        }
    }

    public string GetDisplayName()
    {
        StringBuilder sb = new StringBuilder();

        AppendMemberName(sb, false);

        return sb.ToString();
    }

    public string GetMenuName(ParameterInfo[]? parameters = null)
    {
        StringBuilder sb = new StringBuilder();
        sb.Append("/");
        sb.Append(AssemblyName);
        sb.Append("/");
        var displayNamespace = GeneratorUtility.GetDisplayNamespace(Namespace);
        sb.Append(displayNamespace);
        sb.Append("/");
        var displayName = TypeName;
        sb.Append(displayName);
        sb.Append("/");

        AppendMemberName(sb, true);

        // With MethodType None no parentheses are added. With any other kind they are added even
        // when parameters is null, giving "()".
        if (MethodType != MethodType.None)
        {
            sb.Append("(");
            if (parameters != null)
            {
                int startIndex = 0;
                // An extension method's first parameter is the receiver, so it is left out of the
                // listed signature and the comma check counts from the new start.
                if (IsExtensionMethod)
                    startIndex = 1;

                for (int i = startIndex; i < parameters.Length; ++i)
                {
                    ParameterInfo p = parameters[i];
                    if (i != startIndex)
                        sb.Append(", ");
                    switch (p.RefKind)
                    {
                        case Microsoft.CodeAnalysis.RefKind.In:
                            sb.Append("in ");
                            break;
                        case Microsoft.CodeAnalysis.RefKind.Ref:
                            sb.Append("ref ");
                            break;
                        case Microsoft.CodeAnalysis.RefKind.Out:
                            sb.Append("out ");
                            break;
                    }

                    // For example, parameters ref int a and params string[] b show as "(ref int a,
                    // params string[] b)", using each DisplayTypeName.
                    if (p.IsParams)
                        sb.Append("params ");

                    sb.Append(p.DisplayTypeName);
                    sb.Append(" ");
                    sb.Append(p.Name);
                }
            }

            sb.Append(")");
        }

        return sb.ToString();
    }
}
