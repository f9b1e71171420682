/*
 * Turns an event member into an EventTemplate for script generation. GetTemplate reads the
 * EventData and Member held by the base generator and returns a target field, an optional
 * non-serialized cache field, and one output data port field per event argument. Each argument
 * also gets a parameter declaration string that keeps its ref, out or in modifier, so the template
 * can emit a matching handler signature.
 */
using System.Collections.Immutable;
using System.Text;
using LogicToolkit.ScriptGenerator.Core;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Text;
using static Microsoft.CodeAnalysis.CSharp.SyntaxFactory;

namespace LogicToolkit.ScriptGenerator
{
    internal record EventGenerator : ScriptGenerator<EventData>
    {
        protected override TemplateBase GetTemplate()
        {
            GenerationField targetField = GetTargetField();

            // Event
            bool isUnityEvent = Data.IsUnityEvent;

            GenerationField? targetFieldCache = null;
            // For a Unity event the cache is typed as the event and named m_EventCache. Otherwise,
            // an instance member caches its target as m_TargetCache. A static non-Unity event gets
            // no cache, so TargetFieldCache stays null.
            if (isUnityEvent)
            {
                string typeName = Data.EventTypeName;
                targetFieldCache = new GenerationField
                {
                    TypeName = typeName,
                    FieldTypeName = typeName,
                    FieldName = "m_EventCache",
                    DefaultValue = "null",
                    IsSerializeField = false
                };
            }
            else if (Member.IsStatic is false)
            {
                string typeName = targetField.TypeName;
                targetFieldCache = new GenerationField
                {
                    TypeName = typeName,
                    FieldTypeName = typeName,
                    FieldName = "m_TargetCache",
                    DefaultValue = "null",
                    IsSerializeField = false
                };
            }

            // Arguments
            ArgumentInfo[] arguments = Data.Arguments;
            GenerationArgument[] generationArguments = new GenerationArgument[arguments.Length];
            for (int i = 0; i < arguments.Length; i++)
            {
                ArgumentInfo argumentInfo = arguments[i];
                string typeName = argumentInfo.TypeName;
                // An argument of type "int" gets the field type "OutputDataPort<int>" and the
                // default value "new OutputDataPort<int>()".
                string fieldTypeName = $"OutputDataPort<{typeName}>";

                string argumentName = argumentInfo.Name;
                // The field name is taken from the unescaped argument name, before the keyword
                // check below adds any "@".
                string argumentFieldName = GetParameterFieldName(argumentName);

                string name = argumentName;
                // Reserved keywords are escaped so the name compiles as an identifier, e.g. an
                // argument called "object" becomes "@object".
                if (SyntaxFacts.IsKeywordKind(ParseToken(name).Kind()))
                {
                    name = "@" + name;
                }

#pragma warning disable RS1035 // May only called in netstandard 2.0 compile...
                StringBuilder declarationStatement = new StringBuilder();
                // RefKind.None appends no modifier. An out argument of type "bool" named "found"
                // yields "out bool found".
                switch (argumentInfo.RefKind)
                {
                    case RefKind.Out:
                        declarationStatement.Append("out ");
                        break;
                    case RefKind.Ref:
                        declarationStatement.Append("ref ");
                        break;
                    case RefKind.In:
                        declarationStatement.Append("in ");
                        break;
                }

                declarationStatement.Append(typeName);
                declarationStatement.Append(" ");
                declarationStatement.Append(name);
#pragma warning restore RS1035

                generationArguments[i] = new GenerationArgument
                {
                    ParameterField = new GenerationField
                    {
                        TypeName = typeName,
                        FieldTypeName = fieldTypeName,
                        FieldName = argumentFieldName,
                        DefaultValue = $"new {fieldTypeName}()"
                    },
                    ArgumentDeclarationStatement = declarationStatement.ToString(),
                    FieldName = name
                };
            }

            return new EventTemplate
            {
                ScriptName = ScriptName,
                MovedFrom = MovedFrom,
                MenuName = ScriptDisplayInfo.GetMenuName(null),
                MemberIconKind = MemberIconKind,
                Path = LocationInfo.AssetPath,
                Index = LocationInfo.Index,
                Member = Member,
                DeclaringTypeCodingStyleName = targetField.TypeName,
                IsUnityEvent = isUnityEvent,
                TargetField = targetField,
                TargetFieldCache = targetFieldCache,
                Arguments = generationArguments
            };
        }
    }
}
