/*
 * Turns one script description into a generator object that carries everything later code
 * generation needs for that script. The static Build resolves the declaring type, falling back to
 * a moved-from lookup, then resolves the member and checks obsolete marks, collecting diagnostics
 * as it goes. A missing type or member, or an obsolete mark flagged as an error, ends the work
 * early with a bare GeneratorBase that holds only the location and the diagnostics. Otherwise
 * Build picks a builder subclass by the script's runtime type, copies the resolved state into it,
 * and calls the virtual instance Build, whose overrides finish through Create. The static helpers
 * supply display info, icon kinds, recompute-mode attribute text and parameter lists to these
 * builders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using LogicToolkit.ScriptGenerator.Core;
using Microsoft.CodeAnalysis;

namespace LogicToolkit.ScriptGenerator
{
    /// <summary>
    /// Base builder, which is also the fallback when no subclass matches the script type; its own
    /// Build yields a plain ScriptGenerator that carries only the shared fields.
    /// </summary>
    internal class ScriptGeneratorBuilder
    {
        protected CompilationContext CompilationContext { get; private set; }
        protected ScriptBase Script { get; private set; }
        protected LocationInfo LocationInfo { get; private set; }
        protected ITypeSymbol DeclaringTypeSymbol { get; private set; }
        /// <summary>
        /// True only when the declaring type was not found directly but was found through the
        /// moved-from lookup.
        /// </summary>
        protected bool IsMoved { get; private set; }
        protected ISymbol MemberSymbol { get; private set; }
        protected bool IsValueType { get; private set; }
        protected string DeclaringTypeShortName { get; private set; }
        /// <summary>
        /// Holds null rather than an empty array when no diagnostics were gathered; Create passes
        /// it on unchanged.
        /// </summary>
        protected DiagnosticInfo[] DiagnosticInfos { get; private set; } = null;

        /// <summary>
        /// Overrides replace this to attach script-specific data; the base version fills only the
        /// shared fields.
        /// </summary>
        protected virtual GeneratorBase Build(CancellationToken token)
        {
            return Create<ScriptGenerator>();
        }

        /// <summary>
        /// Runs the checks in a fixed order: type, type obsolete, moved-from note, member, member
        /// obsolete. The first fatal problem returns at once with the diagnostics gathered so far.
        /// </summary>
        public static GeneratorBase Build(CompilationContext compilationContext, ScriptBase script, LocationInfo locationInfo, CancellationToken token)
        {
            // 型情報するの取得
            var memberIdentifier = script.Member;
            var declaringTypeSymbol = compilationContext.GetType(memberIdentifier.DeclaringType);
            bool isMoved = false;
            // The moved-from lookup runs only when the direct lookup fails, so isMoved can be true
            // only for a type reached through it.
            if (declaringTypeSymbol == null)
            {
                declaringTypeSymbol = compilationContext.GetTypeMovedFrom(memberIdentifier.DeclaringType);
                isMoved = declaringTypeSymbol != null;
            }
            if (declaringTypeSymbol == null)
            {
                // The type could not be found either way, so report it by its last nested name.
                // For example "Outer+Inner" becomes "Inner"; with no '+', LastIndexOf gives -1 and
                // the whole name stays.
                string typename = memberIdentifier.DeclaringType.TypeName;
                int index = typename.LastIndexOf('+');
                if (index != -1) typename = typename.Substring(index + 1);
                return new GeneratorBase()
                {
                    LocationInfo = locationInfo,
                    DiagnosticInfos = new DiagnosticInfo[] { new MissingTypeDiagnosticInfo(typename) }
                };
            }

            string declaringTypeShortName = declaringTypeSymbol.Name;

            // Gathers non-fatal diagnostics in order, so the obsolete-type warning comes before
            // the moved-from note and before any member diagnostics.
            List<DiagnosticInfo> diagnosticInfos = new List<DiagnosticInfo>();
            ObsoleteData typeObsolete = compilationContext.GetObsolete(declaringTypeSymbol);
            if (typeObsolete != null)
            {
                var diagnosticInfo = new ObsoleteDiagnosticInfo(declaringTypeShortName, typeObsolete.Message, typeObsolete.Error);
                // An obsolete-as-error type stops here with only this diagnostic; the list is
                // still empty at this point.
                if (typeObsolete.Error)
                {
                    return new GeneratorBase()
                    {
                        LocationInfo = locationInfo,
                        DiagnosticInfos = new DiagnosticInfo[] { diagnosticInfo }
                    };
                }
                diagnosticInfos.Add(diagnosticInfo);
            }
            if (isMoved)
            {
                // Same nested-name trimming as above; the note pairs the old short name with the
                // resolved symbol's name.
                string typename = memberIdentifier.DeclaringType.TypeName;
                int index = typename.LastIndexOf('+');
                if (index != -1) typename = typename.Substring(index + 1);
                diagnosticInfos.Add(new MovedFromTypeDiagnosticInfo(typename, declaringTypeShortName));
            }

            // メンバ情報の取得
            var memberSymbol = compilationContext.GetMemberSymbol(declaringTypeSymbol, memberIdentifier, token);
            // The returned generator keeps any warnings gathered earlier (obsolete type,
            // moved-from) plus the missing constructor or member entry.
            if (memberSymbol == null)
            {
                DiagnosticInfo diagnosticInfo = null;
                if (memberIdentifier is ConstructorIdentifier)
                {
                    diagnosticInfo = new MissingConstructorDiagnosticInfo(declaringTypeShortName);
                }
                else
                {
                    diagnosticInfo = new MissingMemberDiagnosticInfo(declaringTypeShortName, memberIdentifier.Name);
                }
                diagnosticInfos.Add(diagnosticInfo);
                return new GeneratorBase()
                {
                    LocationInfo = locationInfo,
                    DiagnosticInfos = diagnosticInfos.ToArray()
                };
            }
            ObsoleteData memberObsolete = compilationContext.GetObsolete(memberSymbol);
            // When the property itself carries no obsolete mark, check the accessor the script
            // will use: the getter for GetPropertyScript and the setter for SetPropertyScript.
            // Other script kinds, or a property without that accessor, skip this check.
            if (memberObsolete == null)
            {
                if (memberSymbol is IPropertySymbol propertySymbol)
                {
                    IMethodSymbol methodSymbol = null;
                    if (script is GetPropertyScript)
                    {
                        methodSymbol = propertySymbol.GetMethod;
                    }
                    else if (script is SetPropertyScript)
                    {
                        methodSymbol = propertySymbol.SetMethod;
                    }
                    if (methodSymbol != null)
                    {
                        memberObsolete = compilationContext.GetObsolete(methodSymbol);
                    }
                }
            }

            if (memberObsolete != null)
            {
                // The label joins the type's short name and the identifier's Name, not the
                // symbol's name. Only Error stops the build; a warning rides along.
                diagnosticInfos.Add(new ObsoleteDiagnosticInfo(declaringTypeShortName + "." + memberIdentifier.Name, memberObsolete.Message, memberObsolete.Error));
                if (memberObsolete.Error)
                {
                    return new GeneratorBase()
                    {
                        LocationInfo = locationInfo,
                        DiagnosticInfos = diagnosticInfos.ToArray()
                    };
                }
            }

            // Kept null when nothing was gathered, matching the null default of DiagnosticInfos.
            DiagnosticInfo[] diagInfos = null;
            if (diagnosticInfos.Count > 0)
            {
                diagInfos = diagnosticInfos.ToArray();
            }

            // Passed to the subclass builders; SetPropertyGeneratorBuilder uses it to decide its
            // fixed-dirty flag.
            bool isValueType = declaringTypeSymbol.IsValueType;

            // The first matching script type wins. Every branch copies the same resolved state, so
            // a new shared property has to be added to each initializer, including the fallback
            // below.
            ScriptGeneratorBuilder builder = null;
            if (script is GetPropertyScript)
            {
                builder = new GetPropertyGeneratorBuilder()
                {
                    CompilationContext = compilationContext,
                    Script = script,
                    LocationInfo = locationInfo,
                    DeclaringTypeSymbol = declaringTypeSymbol,
                    IsMoved = isMoved,
                    MemberSymbol = memberSymbol,
                    IsValueType = isValueType,
                    DeclaringTypeShortName = declaringTypeShortName,
                    DiagnosticInfos = diagInfos
                };
            }
            else if (script is SetPropertyScript)
            {
                builder = new SetPropertyGeneratorBuilder()
                {
                    CompilationContext = compilationContext,
                    Script = script,
                    LocationInfo = locationInfo,
                    DeclaringTypeSymbol = declaringTypeSymbol,
                    IsMoved = isMoved,
                    MemberSymbol = memberSymbol,
                    IsValueType = isValueType,
                    DeclaringTypeShortName = declaringTypeShortName,
                    DiagnosticInfos = diagInfos
                };
            }
            else if (script is NewInstanceScript)
            {
                builder = new NewInstanceGeneratorBuilder()
                {
                    CompilationContext = compilationContext,
                    Script = script,
                    LocationInfo = locationInfo,
                    DeclaringTypeSymbol = declaringTypeSymbol,
                    IsMoved = isMoved,
                    MemberSymbol = memberSymbol,
                    IsValueType = isValueType,
                    DeclaringTypeShortName = declaringTypeShortName,
                    DiagnosticInfos = diagInfos
                };
            }
            else if (script is InvokeMethodScript)
            {
                builder = new InvokeMethodGeneratorBuilder()
                {
                    CompilationContext = compilationContext,
                    Script = script,
                    LocationInfo = locationInfo,
                    DeclaringTypeSymbol = declaringTypeSymbol,
                    IsMoved = isMoved,
                    MemberSymbol = memberSymbol,
                    IsValueType = isValueType,
                    DeclaringTypeShortName = declaringTypeShortName,
                    DiagnosticInfos = diagInfos
                };
            }
            else if (script is EventScript)
            {
                builder = new EventGeneratorBuilder()
                {
                    CompilationContext = compilationContext,
                    Script = script,
                    LocationInfo = locationInfo,
                    DeclaringTypeSymbol = declaringTypeSymbol,
                    IsMoved = isMoved,
                    MemberSymbol = memberSymbol,
                    IsValueType = isValueType,
                    DeclaringTypeShortName = declaringTypeShortName,
                    DiagnosticInfos = diagInfos
                };
            }
            else if (script is TweenScript)
            {
                builder = new TweenGeneratorBuilder()
                {
                    CompilationContext = compilationContext,
                    Script = script,
                    LocationInfo = locationInfo,
                    DeclaringTypeSymbol = declaringTypeSymbol,
                    IsMoved = isMoved,
                    MemberSymbol = memberSymbol,
                    IsValueType = isValueType,
                    DeclaringTypeShortName = declaringTypeShortName,
                    DiagnosticInfos = diagInfos
                };
            }
            else if (script is AwaitScript)
            {
                builder = new AwaitGeneratorBuilder()
                {
                    CompilationContext = compilationContext,
                    Script = script,
                    LocationInfo = locationInfo,
                    DeclaringTypeSymbol = declaringTypeSymbol,
                    IsMoved = isMoved,
                    MemberSymbol = memberSymbol,
                    IsValueType = isValueType,
                    DeclaringTypeShortName = declaringTypeShortName,
                    DiagnosticInfos = diagInfos
                };
            }

            // Script types not listed above still produce a generator through the base Build.
            if (builder == null)
            {
                builder = new ScriptGeneratorBuilder()
                {
                    CompilationContext = compilationContext,
                    Script = script,
                    LocationInfo = locationInfo,
                    DeclaringTypeSymbol = declaringTypeSymbol,
                    IsMoved = isMoved,
                    MemberSymbol = memberSymbol,
                    IsValueType = isValueType,
                    DeclaringTypeShortName = declaringTypeShortName,
                    DiagnosticInfos = diagInfos
                };
            }

            // Virtual dispatch runs the chosen subclass's override.
            return builder.Build(token);
        }

        /// <summary>
        /// Fills the fields shared by every generator.
        /// </summary>
        protected T Create<T>() where T : ScriptGenerator, new()
        {
            // Each Create call works out the type name, kind and icon kind again from the
            // builder's stored state.
            var type = DeclaringTypeSymbol;
            string codingStyleName = GetCodingStyleName(type);
            TypeKind typeKind = CompilationContext.GetTypeKind(type);
            string iconKind = GetMemberIconKind(Script, MemberSymbol);
            T data = new T
            {
                ScriptName = Script.ScriptName,
                MovedFrom = Script.MovedFrom,
                Member = Script.Member,

                LocationInfo = LocationInfo,

                ScriptDisplayInfo = ToScriptDisplayInfo(CompilationContext.AssemblyName, Script, type, MemberSymbol),
                MemberIconKind = iconKind,
                TargetTypeName = codingStyleName,
                TargetTypeKind = typeKind,
                DiagnosticInfos = DiagnosticInfos
            };
            return data;
        }
        
        /// <summary>
        /// Same shared fields as Create&lt;T&gt; plus the typed Data payload. The two initializers
        /// are kept by hand, so a field added to one must be added to the other.
        /// </summary>
        protected T Create<T, TData>(TData data) where T : ScriptGenerator<TData>, new()
        {
            var type = DeclaringTypeSymbol;
            string codingStyleName = GetCodingStyleName(type);
            TypeKind typeKind = CompilationContext.GetTypeKind(type);
            string iconKind = GetMemberIconKind(Script, MemberSymbol);
            T ret = new T
            {
                LocationInfo = LocationInfo,
                DiagnosticInfos = DiagnosticInfos,

                ScriptName = Script.ScriptName,
                MovedFrom = Script.MovedFrom,
                Member = Script.Member,
                
                ScriptDisplayInfo = ToScriptDisplayInfo(CompilationContext.AssemblyName, Script, type, MemberSymbol),
                MemberIconKind = iconKind,
                TargetTypeName = codingStyleName,
                TargetTypeKind = typeKind,
                Data = data
            };
            return ret;
        }
        
        /// <summary>
        /// Display format for type names: no global:: prefix, containing types but no namespace
        /// (the namespace is passed to ScriptDisplayInfo separately), type parameters, keyword
        /// names such as int, and the nullable '?' on reference types.
        /// </summary>
        private static Microsoft.CodeAnalysis.SymbolDisplayFormat s_TypeSymbolDisplayFormat
            = new Microsoft.CodeAnalysis.SymbolDisplayFormat(
            globalNamespaceStyle: Microsoft.CodeAnalysis.SymbolDisplayGlobalNamespaceStyle.Omitted,
            typeQualificationStyle: Microsoft.CodeAnalysis.SymbolDisplayTypeQualificationStyle.NameAndContainingTypes,
            genericsOptions: Microsoft.CodeAnalysis.SymbolDisplayGenericsOptions.IncludeTypeParameters,
            miscellaneousOptions: Microsoft.CodeAnalysis.SymbolDisplayMiscellaneousOptions.UseSpecialTypes
            | Microsoft.CodeAnalysis.SymbolDisplayMiscellaneousOptions.IncludeNullableReferenceTypeModifier
            );

        /// <summary>
        /// FullyQualifiedFormat includes the global:: alias and the full namespace, so the name
        /// resolves unambiguously in generated code.
        /// </summary>
        public static string GetCodingStyleName(ITypeSymbol type)
        {
            return type.ToDisplayString(Microsoft.CodeAnalysis.SymbolDisplayFormat.FullyQualifiedFormat);
        }

        /// <summary>
        /// The prefix follows the script kind, for example "Get " for GetPropertyScript, "Tween "
        /// for TweenScript and "" for method, constructor or event scripts. Non-method members keep
        /// MethodType.None and their raw name.
        /// </summary>
        private static ScriptDisplayInfo ToScriptDisplayInfo(string assemblyName, ScriptBase scriptBase, ITypeSymbol typeSymbol, ISymbol memberSymbol)
        {
            string prefix = null;
            if (scriptBase is GetPropertyScript)
            {
                prefix = "Get ";
            }
            else if (scriptBase is SetPropertyScript)
            {
                prefix = "Set ";
            }
            else if (scriptBase is TweenScript)
            {
                prefix = "Tween ";
            }
            else if (scriptBase is AwaitScript)
            {
                prefix = "Await ";
            }
            else
            {
                prefix = "";
            }

            MethodType methodType = MethodType.None;
            string memberdisplayname = memberSymbol.Name;
            bool hasExtensionMethod = false;
            if (memberSymbol is IMethodSymbol methodSymbol)
            {
                // Constructors are marked as such and keep the symbol's own name.
                if (methodSymbol.MethodKind == MethodKind.Constructor)
                {
                    methodType = MethodType.Constructor;
                }
                else if(methodSymbol != null 
                    && (methodSymbol.MethodKind == MethodKind.UserDefinedOperator || methodSymbol.MethodKind == MethodKind.BuiltinOperator)
                    && GeneratorUtility.TryGetOperator(memberSymbol.Name, out string label))
                {
                    methodType = MethodType.Operator;
                    memberdisplayname = label;
                }
                else
                {
                    methodType = MethodType.Normal;
                    // For an extension method, the display type becomes the type of its first
                    // parameter, so it is listed under the type it extends rather than its static
                    // class. Only the local typeSymbol changes.
                    if (memberSymbol.IsStatic && methodSymbol.IsExtensionMethod && methodSymbol.Parameters.Length >= 1)
                    {
                        hasExtensionMethod = true;
                        typeSymbol = methodSymbol.Parameters[0].Type;
                    }
                }
            }

            return new ScriptDisplayInfo(
                prefix,
                assemblyName,
                typeSymbol.GetNamespace(),
                typeSymbol.ToDisplayString(s_TypeSymbolDisplayFormat),
                methodType,
                memberdisplayname,
                hasExtensionMethod);
        }

        /// <summary>
        /// Returns the text of an enum member expression, not a value. EventScript is checked
        /// first, so it gets an event icon whatever the symbol kind. Extension methods get one icon
        /// whether static or not, and any other symbol kind gives null.
        /// </summary>
        private static string GetMemberIconKind(ScriptBase script, ISymbol member)
        {
            if (script is EventScript)
            {
                return member.IsStatic ? "MemberIconKind.StaticEvent" : "MemberIconKind.Event";
            }
            else if (member is IFieldSymbol)
            {
                return member.IsStatic ? "MemberIconKind.StaticField" : "MemberIconKind.Field";
            }
            else if (member is IPropertySymbol)
            {
                return member.IsStatic ? "MemberIconKind.StaticProperty" : "MemberIconKind.Property";
            }
            else if (member is IEventSymbol)
            {
                return member.IsStatic ? "MemberIconKind.StaticEvent" : "MemberIconKind.Event";
            }
            else if (member is IMethodSymbol methodSymbol)
            {
                if (methodSymbol.IsExtensionMethod)
                {
                    return "MemberIconKind.ExtensionMethod";
                }
                else
                {
                    return member.IsStatic ? "MemberIconKind.StaticMethod" : "MemberIconKind.Method";
                }
            }

            return null;
        }

        private static bool IsFixedDirty(CompilationContext context, ITypeSymbol declaringType, ISymbol member)
        {
            // Static members are never fixed dirty; instance members are fixed dirty exactly when
            // the context reports the declaring type as immutable.
            if(member.IsStatic)
            {
                return false;
            }
            return context.IsImmutableType(declaringType);
        }

        /// <summary>
        /// Returns attribute text for generated code. For example, Auto on an instance member of a
        /// type the context treats as immutable gives "FixedRecomputeMode(RecomputeMode.Dirty)".
        /// Auto on a static member gives "DefaultRecomputeMode(RecomputeMode.Node)", and any
        /// unlisted setting gives null.
        /// </summary>
        public static string GetRecomputeModeAttribute(CompilationContext context, ComputableScript script, ITypeSymbol declaringType, ISymbol member)
        {
            switch (script.RecomputeModeSettings)
            {
                case RecomputeModeSettings.Auto:
                    {
                        if (IsFixedDirty(context, declaringType, member))
                        {
                            return "FixedRecomputeMode(RecomputeMode.Dirty)";
                        }
                        else
                        {
                            return "DefaultRecomputeMode(RecomputeMode.Node)";
                        }
                    }
                case RecomputeModeSettings.Default:
                    {
                        // Default and Fixed insert the enum name from the script; for example a
                        // RecomputeMode rendering as "Dirty" gives
                        // "DefaultRecomputeMode(RecomputeMode.Dirty)".
                        return "DefaultRecomputeMode(RecomputeMode." + script.RecomputeMode + ")";
                    }
                case RecomputeModeSettings.Fixed:
                    {
                        return "FixedRecomputeMode(RecomputeMode." + script.RecomputeMode + ")";
                    }
                default:
                    {
                        return null;
                    }
            }
        }

        /// <summary>
        /// Builds one ParameterInfo per parameter in declaration order.
        /// </summary>
        public static List<ParameterInfo> GetParameters(CompilationContext generatorContext, IMethodSymbol methodSymbol, ref bool isFieldPlacementBottom)
        {
            List<ParameterInfo> parameterInfos = new List<ParameterInfo>();
            for (int i = 0; i < methodSymbol.Parameters.Length; ++i)
            {
                var parameterInfo = methodSymbol.Parameters[i];

                var type = parameterInfo.Type;
                TypeKind typeKind = generatorContext.GetTypeKind(type);
                bool isCancelToken = generatorContext.IsCancellationToken(type);
                string codingStyleName = GetCodingStyleName(type);

                // The flag is sticky and passed by ref: once a ref parameter is seen, it and every
                // later parameter get true, and the caller sees true afterwards. For (int a, ref
                // int b, int c) the flags are false, true, true. Out and in parameters do not set
                // it, and a caller passing true marks every parameter.
                if (parameterInfo.RefKind == RefKind.Ref)
                {
                    isFieldPlacementBottom = true;
                }

                ParameterInfo info = new ParameterInfo
                {
                    TypeName = codingStyleName,
                    DisplayTypeName = type.ToDisplayString(Microsoft.CodeAnalysis.SymbolDisplayFormat.MinimallyQualifiedFormat),
                    TypeKind = typeKind,
                    Name = parameterInfo.Name,
                    RefKind = parameterInfo.RefKind,
                    IsParams = parameterInfo.IsParams,
                    IsCancellationToken = isCancelToken && (parameterInfo.RefKind == RefKind.None || parameterInfo.RefKind == RefKind.In),
                    IsFieldPlacementBottom = isFieldPlacementBottom
                };
                parameterInfos.Add(info);
            }
            return parameterInfos;
        }
    }
}
