/*
 * Base records for generators that turn one member description into one generated C# script. The
 * non-generic record holds the shared identity and display values, which are set through init
 * properties. OnGenerate asks the virtual GetTemplate for a template, renders it and adds the text
 * as ScriptName.g.cs. A null template, the base default, adds nothing. The generic subclass adds a
 * typed Data payload for derived generators.
 */
using LogicToolkit.ScriptGenerator.Core;
using Microsoft.CodeAnalysis;

namespace LogicToolkit.ScriptGenerator;

record ScriptGenerator<T> : ScriptGenerator
{
    public T Data { get; init; } = default!;
}

record ScriptGenerator : GeneratorBase
{
    public string ScriptName { get; init; } = null!;

    public MovedFromIdentifier MovedFrom { get; init; } = null!;

    public MemberIdentifier Member { get; init; } = null!;

    public ScriptDisplayInfo ScriptDisplayInfo { get; init; }

    public string MemberIconKind { get; init; } = null!;

    public string TargetTypeName { get; init; } = null!;

    public TypeKind TargetTypeKind { get; init; }

    protected virtual TemplateBase? GetTemplate() => null;

    public string GetTargetInputFieldTypeName()
    {
        string inputFieldName = GetInputFieldName(TargetTypeName, TargetTypeKind);
        return inputFieldName;
    }

    public GenerationField GetTargetField()
    {
        string targetInputFieldTypeName = GetTargetInputFieldTypeName();
        return new GenerationField
        {
            TypeName = TargetTypeName,
            FieldTypeName = targetInputFieldTypeName,
            FieldName = "m_Target",
            DefaultValue = "new " + targetInputFieldTypeName + "()"
        };
    }

    protected override void OnGenerate(SourceProductionContext context)
    {
        TemplateBase? template = GetTemplate();
        if (template != null)
        {
            string source = template.Generate();
            // Roslyn requires hint names to be unique within a run, so two generators sharing a
            // ScriptName would collide here.
            context.AddSource(ScriptName + ".g.cs", source);
        }
    }

    /// <summary>
    /// For example, Component with "Rigidbody" gives "InputComponent&lt;Rigidbody&gt;". A kind
    /// without its own case falls back to "InputField&lt;typeName&gt;".
    /// </summary>
    public static string GetInputFieldName(string typeName, TypeKind typeKind) => typeKind switch
    {
        TypeKind.GameObject => "InputGameObject",
        TypeKind.Component => "InputComponent<" + typeName + ">",
        TypeKind.SystemType => "InputSystemType",
        TypeKind.Quaternion => "InputQuaternion",
        _ => "InputField<" + typeName + ">"
    };

    public static string GetParameterFieldName(string name)
    {
        // Only the first character is dropped, so the underscore stays: "m_Speed" becomes
        // "_Speed", "speed" becomes "_speed", and "_x" is returned unchanged.
        if (name.StartsWith("m_") || name.StartsWith("s_") || name.StartsWith("k_"))
        {
            return name.Substring(1);
        }
        if (!name.StartsWith("_"))
        {
            return "_" + name;
        }
        return name;
    }

    public static GenerationParameter[] ToParameters(ParameterInfo[] infos)
    {
        // The output keeps the input order, and an empty array yields an empty result.
        var info = new GenerationParameter[infos.Length];
        for (int i = 0; i < infos.Length; i++)
        {
            info[i] = infos[i].ToGenerationParameter();
        }

        return info;
    }
}
