/*
 * Converts reflected types and members from a MetadataCache into the identifiers, script names,
 * signatures, icons and component types that the script generator and editor use, and writes
 * generated script assemblies to disk. Conversions are memoised in static dictionaries keyed by
 * the reflected object, so each type or member is converted once for the life of the static class.
 * The member catalog is built once on a background thread: each assembly group that is not skipped
 * is walked, and CollectMembers applies its legality filters and emits one ScriptKey per member
 * and ScriptType. CreateScript pairs a name from GetScriptCacheKey with a MemberIdentifier.
 * WriteScriptAssembly collects references from each script's declaring assembly, then writes the
 * asmdef, an rsp file and the serialized GeneratorFile.
 */
using ComponentTypes;
using Connectors;
using Localization;
using LogicToolkit;
using LogicToolkit.Editors;
using LogicToolkit.Editors.Generator;
using LogicToolkit.ScriptGenerator.Core;
using Metadata;
using Reflection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using UnityEditor;
using UnityEditor.Compilation;
using UnityEngine;

namespace Controls
{
    internal static class GeneratorHelper
    {
        /// <summary>
        /// Upper bound on the length of a name built by GetScriptCacheKey. Above it, the member
        /// part of the name is replaced by its checksum.
        /// </summary>
        private const int MaxScriptNameLength = 980;

        /// <summary>
        /// Same value as GeneratorFile.generatorAssemblyName. GetGeneratedAssemblyName uses it when
        /// composing names.
        /// </summary>
        public static readonly string GeneratorAssemblyName = GeneratorFile.generatorAssemblyName;

        /// <summary>
        /// Shared catalog build. GetMemberCatalogAsync creates it lazily under memberCatalogLock,
        /// so all callers await the same task.
        /// </summary>
        private static Task<ScriptKey[]> memberCatalogTask;
        /// <summary>
        /// Memo of ToTypeIdentifier results. Entries are never removed, so an identifier keeps the
        /// shape the type had on its first conversion.
        /// </summary>
        private static Dictionary<ReflectedType, TypeIdentifier> typeIdentifiers = new Dictionary<ReflectedType, TypeIdentifier>();
        /// <summary>
        /// Memo of GetMemberIdentifier results, filled the same way as typeIdentifiers.
        /// </summary>
        private static Dictionary<MemberInfoBase, MemberIdentifier> memberIdentifiers = new Dictionary<MemberInfoBase, MemberIdentifier>();
        /// <summary>
        /// Maps a value type to the Interpolator&lt;&gt; implementations found for it. It stays
        /// null until the first GetInterpolatorTypes call fills it from a full metadata scan.
        /// </summary>
        private static Dictionary<ReflectedType, IReadOnlyList<ReflectedType>> interpolatorValueTypes = null;
        private static object memberCatalogLock = new object();
        /// <summary>
        /// Null until GetAnalyzerAssemblies computes it. After that the same list is returned on
        /// every call.
        /// </summary>
        private static List<AssemblyInfo> analyzerAssemblies = null;

        /// <summary>
        /// Builds a TypeIdentifier once per ReflectedType and then reuses it. TypeName is FullName
        /// with the namespace and its following dot cut off. For Namespace "A.B" and FullName
        /// "A.B.Outer+Inner" it keeps "Outer+Inner", so nested types keep their '+' separator for
        /// ToCodeString to convert later. A type with a null or empty namespace keeps its whole
        /// FullName.
        /// </summary>
        public static TypeIdentifier ToTypeIdentifier(ReflectedType bridgedType)
        {
            if (!typeIdentifiers.TryGetValue(bridgedType, out TypeIdentifier typeIdentifier))
            {
                string ns = bridgedType.Namespace();
                string tn = bridgedType.FullName();
                if (!string.IsNullOrEmpty(ns))
                {
                    // The +1 also removes the dot that joins the namespace to the type name.
                    tn = tn.Substring(ns.Length + 1);
                }
                typeIdentifier = new TypeIdentifier
                {
                    AssemblyName = bridgedType.Assembly().GetName(),
                    TypeName = tn,
                    Namespace = ns,
                    IsValueType = bridgedType.IsValueType(),
                    IsStatic = bridgedType.IsAbstract() && !bridgedType.IsSealed()
                };
                typeIdentifiers.Add(bridgedType, typeIdentifier);
            }
            return typeIdentifier;
        }

        /// <summary>
        /// A void return gives the default ReturnIdentifier, so no TypeIdentifier is created for
        /// void. A by-ref return is unwrapped to its element type, and the by-ref fact is kept in
        /// IsByRef. IsReadOnly comes from IsReadOnlyAttribute on the return parameter, which marks
        /// ref readonly returns.
        /// </summary>
        public static ReturnIdentifier ToReturnIdentifier(ParameterModel bridgedReturnParameter)
        {
            ReflectedType returnBridgedType = bridgedReturnParameter.ParameterType;
            // The check compares FullName strings because the value is a ReflectedType, not a
            // System.Type.
            if (returnBridgedType.FullName() == typeof(void).FullName)
            {
                return default;
            }
            bool returnIsByRef = returnBridgedType.IsByReference();
            if (returnIsByRef)
            {
                returnBridgedType = returnBridgedType.ElementType();
            }
            return new ReturnIdentifier
            {
                ReturnType = ToTypeIdentifier(returnBridgedType),
                IsByRef = returnIsByRef,
                IsReadOnly = bridgedReturnParameter.IsDefined(typeof(IsReadOnlyAttribute), false)
            };
        }

        /// <summary>
        /// The modifier is computed before the type is unwrapped, because GetParameterModifier
        /// needs the by-ref flag on the original parameter type to tell Out and Ref from None. For
        /// an out int parameter, the stored ParameterType describes int and Modifier carries Out.
        /// </summary>
        public static ParameterIdentifier ToParameterIdentifier(ParameterModel bridgedParameter)
        {
            ParameterModifier parameterModifier = GetParameterModifier(bridgedParameter);
            ReflectedType parameterBridgedType = bridgedParameter.ParameterType;
            if (parameterBridgedType.IsByReference())
            {
                parameterBridgedType = parameterBridgedType.ElementType();
            }
            return new ParameterIdentifier
            {
                ParameterType = ToTypeIdentifier(parameterBridgedType),
                Name = bridgedParameter.Name,
                Modifier = parameterModifier
            };
        }

        /// <summary>
        /// Dispatches on the concrete member kind, and each kind maps to exactly one identifier
        /// type. A MemberRecord becomes a ConstructorIdentifier, and a PropertyAccessor becomes a
        /// MethodIdentifier that also carries return information and IsSpecialName. Both convert
        /// every parameter in declaration order. Every identifier gets its DeclaringType through
        /// the memoised ToTypeIdentifier. A member of any other kind throws ArgumentException.
        /// </summary>
        private static MemberIdentifier ToMemberIdentifierInternal(MemberInfoBase bridgedMember)
        {
            TypeIdentifier declaringType = ToTypeIdentifier(bridgedMember.GetDeclaringType());
            if (bridgedMember is FieldRecord bridgedField)
            {
                return new FieldIdentifier
                {
                    DeclaringType = declaringType,
                    IsStatic = bridgedField.IsStatic(),
                    Name = bridgedField.GetName()
                };
            }
            if (bridgedMember is PropertyDescriptor bridgedProperty)
            {
                return new PropertyIdentifier
                {
                    DeclaringType = declaringType,
                    IsStatic = bridgedProperty.IsStatic(),
                    Name = bridgedProperty.GetName()
                };
            }
            if (bridgedMember is MemberRecord bridgedConstructor)
            {
                // The parameter list is fetched again for each index. The array length and the
                // loop bound both come from the same Count.
                ParameterIdentifier[] parameters = new ParameterIdentifier[bridgedConstructor.GetParameters().Count];
                for (int i = 0; i < bridgedConstructor.GetParameters().Count; i++)
                {
                    parameters[i] = ToParameterIdentifier(bridgedConstructor.GetParameters()[i]);
                }
                return new ConstructorIdentifier
                {
                    DeclaringType = declaringType,
                    IsStatic = bridgedConstructor.IsStatic(),
                    Name = bridgedConstructor.GetName(),
                    Parameters = parameters
                };
            }
            if (bridgedMember is PropertyAccessor bridgedMethod)
            {
                ParameterIdentifier[] parameters = new ParameterIdentifier[bridgedMethod.GetParameters().Count];
                for (int i = 0; i < bridgedMethod.GetParameters().Count; i++)
                {
                    parameters[i] = ToParameterIdentifier(bridgedMethod.GetParameters()[i]);
                }
                // IsSpecialName is kept so that GetMemberSignature can later render operator
                // methods without the reflected member.
                return new MethodIdentifier
                {
                    DeclaringType = declaringType,
                    IsStatic = bridgedMethod.IsStatic(),
                    IsSpecialName = bridgedMethod.IsSpecialName(),
                    Name = bridgedMethod.GetName(),
                    Return = ToReturnIdentifier(bridgedMethod.GetReturnParameter()),
                    Parameters = parameters
                };
            }
            if (bridgedMember is EventRecord bridgedEvent)
            {
                return new EventIdentifier
                {
                    DeclaringType = declaringType,
                    IsStatic = bridgedEvent.IsStatic(),
                    Name = bridgedEvent.GetName()
                };
            }
            throw new ArgumentException(string.Format(StringTable.GetString463(), bridgedMember));
        }

        /// <summary>
        /// The first successful conversion is stored, and later calls return that same identifier
        /// instance. A member that throws in ToMemberIdentifierInternal is never cached, so it
        /// throws again on every call.
        /// </summary>
        public static MemberIdentifier GetMemberIdentifier(MemberInfoBase bridgedMember)
        {
            if (!memberIdentifiers.TryGetValue(bridgedMember, out MemberIdentifier memberIdentifier))
            {
                memberIdentifier = ToMemberIdentifierInternal(bridgedMember);
                memberIdentifiers.Add(bridgedMember, memberIdentifier);
            }
            return memberIdentifier;
        }

        /// <summary>
        /// Reports whether the generated script has to work by reference. This applies to a member
        /// for which IsStatic() is false on a declaring type for which IsValueType() is true. For
        /// methods it also applies to any non-void return, or to any out or ref parameter.
        /// </summary>
        public static bool NeedsByRefScript(MemberInfoBase bridgedMember)
        {
            if (bridgedMember is PropertyAccessor bridgedMethod)
            {
                if (!bridgedMethod.IsStatic() && bridgedMethod.GetDeclaringType().IsValueType())
                {
                    return true;
                }
                // Any non-void return counts, even on a static method of a reference type. An
                // Invoke of a static method returning int therefore needs the by-ref script.
                if (bridgedMethod.GetReturnParameter().ParameterType.FullName() != typeof(void).FullName)
                {
                    return true;
                }
                // Only Out and Ref parameters trigger by-ref. In and Params parameters do not.
                foreach (ParameterModel p in bridgedMethod.GetParameters())
                {
                    ParameterModifier parameterModifier = GetParameterModifier(p);
                    if (parameterModifier == ParameterModifier.Out || parameterModifier == ParameterModifier.Ref)
                    {
                        return true;
                    }
                }
            }
            else if (bridgedMember is FieldRecord bridgedField)
            {
                return !bridgedField.IsStatic() && bridgedField.GetDeclaringType().IsValueType();
            }
            else if (bridgedMember is PropertyDescriptor bridgedProperty)
            {
                return !bridgedProperty.IsStatic() && bridgedProperty.GetDeclaringType().IsValueType();
            }
            // A method that passes every check above, and any member matching none of the three
            // kinds, ends here with false.
            return false;
        }

        /// <summary>
        /// Decides by the type a read produces: the method return, the field type or the property
        /// type. Only an exact FullName match with System.Boolean counts, so a nullable bool or a
        /// ref bool return gives false. A missing return parameter also gives false.
        /// </summary>
        public static bool ReturnsBoolean(MemberInfoBase bridgedMember)
        {
            ReflectedType bridgedType = null;
            if (bridgedMember is PropertyAccessor bridgedMethod)
            {
                bridgedType = bridgedMethod.GetReturnParameter()?.ParameterType;
            }
            else if (bridgedMember is FieldRecord bridgedField)
            {
                bridgedType = bridgedField.FieldType;
            }
            else if (bridgedMember is PropertyDescriptor bridgedProperty)
            {
                bridgedType = bridgedProperty.GetPropertyType();
            }
            return bridgedType is not null && bridgedType.FullName() == typeof(bool).FullName;
        }

        /// <summary>
        /// Picks the script class from scriptType and checks that the identifier kind fits it. Get,
        /// Set and Tween need an identifier deriving from FieldIdentifierBase. Event also accepts
        /// an EventIdentifier. NewInstance needs a ConstructorIdentifier, and Invoke and Await need
        /// a MethodIdentifier. Any other pairing falls out of the switch and throws
        /// ArgumentException. The same member gives different script names for different script
        /// types, because scriptType is part of the name.
        /// </summary>
        public static ScriptBase CreateScript(MemberInfoBase bridgedMember, ScriptType scriptType)
        {
            string scriptName = GetScriptCacheKey(bridgedMember, scriptType);
            MemberIdentifier member = GetMemberIdentifier(bridgedMember);
            if (bridgedMember is null)
            {
                throw new ArgumentException(string.Format(StringTable.GetString463(), bridgedMember));
            }
            switch (scriptType)
            {
                case ScriptType.Get:
                    if (member is FieldIdentifierBase)
                    {
                        return new GetPropertyScript { ScriptName = scriptName, Member = member };
                    }
                    break;
                case ScriptType.Set:
                    if (member is FieldIdentifierBase)
                    {
                        return new SetPropertyScript { ScriptName = scriptName, Member = member };
                    }
                    break;
                case ScriptType.NewInstance:
                    if (member is ConstructorIdentifier)
                    {
                        return new NewInstanceScript { ScriptName = scriptName, Member = member };
                    }
                    break;
                case ScriptType.Invoke:
                    if (member is MethodIdentifier)
                    {
                        return new InvokeMethodScript { ScriptName = scriptName, Member = member };
                    }
                    break;
                case ScriptType.Event:
                    if (member is FieldIdentifierBase || member is EventIdentifier)
                    {
                        return new EventScript { ScriptName = scriptName, Member = member };
                    }
                    break;
                case ScriptType.Tween:
                    if (member is FieldIdentifierBase)
                    {
                        return new TweenScript { ScriptName = scriptName, Member = member };
                    }
                    break;
                case ScriptType.Await:
                    if (member is MethodIdentifier)
                    {
                        return new AwaitScript { ScriptName = scriptName, Member = member };
                    }
                    break;
            }
            throw new ArgumentException(string.Format(StringTable.GetString463(), bridgedMember));
        }

        /// <summary>
        /// Checks run in precedence order: ParamArrayAttribute first, then out, then in, then any
        /// remaining by-ref type as Ref. An out flag on a type that is not by-ref is not reported
        /// as Out. In parameters are by-ref too, so the IsIn check must come before the final
        /// by-ref check, or they would come out as Ref.
        /// </summary>
        public static ParameterModifier GetParameterModifier(ParameterModel bridgedParameter)
        {
            if (bridgedParameter.IsDefined(typeof(ParamArrayAttribute), false))
            {
                return ParameterModifier.Params;
            }
            if (bridgedParameter.IsOut && bridgedParameter.ParameterType.IsByReference())
            {
                return ParameterModifier.Out;
            }
            if (bridgedParameter.IsIn)
            {
                return ParameterModifier.In;
            }
            if (bridgedParameter.ParameterType.IsByReference())
            {
                return ParameterModifier.Ref;
            }
            return ParameterModifier.None;
        }

        /// <summary>
        /// Only Set, Get, Tween and Await add a suffix. NewInstance, Invoke and Event signatures
        /// end with the name or the parameter list.
        /// </summary>
        private static void AppendScriptType(StringBuilder stringBuilder, ScriptType scriptType)
        {
            switch (scriptType)
            {
                case ScriptType.Set:
                    stringBuilder.Append(StringTable.GetString464());
                    break;
                case ScriptType.Get:
                    stringBuilder.Append(StringTable.GetString465());
                    break;
                case ScriptType.Tween:
                    stringBuilder.Append(StringTable.GetString466());
                    break;
                case ScriptType.Await:
                    stringBuilder.Append(StringTable.GetString467());
                    break;
            }
        }

        /// <summary>
        /// None adds nothing, so plain parameters show only their type and name.
        /// </summary>
        private static void AppendParameterModifier(StringBuilder stringBuilder, ParameterModifier parameterModifier)
        {
            switch (parameterModifier)
            {
                case ParameterModifier.In:
                    stringBuilder.Append(StringTable.GetString468());
                    break;
                case ParameterModifier.Out:
                    stringBuilder.Append(StringTable.GetString469());
                    break;
                case ParameterModifier.Ref:
                    stringBuilder.Append(StringTable.GetString470());
                    break;
                case ParameterModifier.Params:
                    stringBuilder.Append(StringTable.GetString471());
                    break;
            }
        }

        /// <summary>
        /// Turns a reflection-style type name into source text, working recursively from the
        /// outside in. Names listed by TypeDisplayUtility as primitives return their keyword form.
        /// Otherwise a trailing '&amp;' or '*' is peeled off and replaced by a StringTable suffix.
        /// Generic names are rebuilt argument by argument, array ranks are copied as written, and
        /// '+' between nested types becomes '.'. The keyword lookup uses the namespace-joined name,
        /// but ordinary types come back without their namespace.
        /// </summary>
        private static string ToCodeString(string @namespace, string typeIdentifier)
        {
            string @namespaceUnderlined;
            if (!string.IsNullOrEmpty(@namespace))
            {
                @namespaceUnderlined = @namespace + StringTable.GetString298();
            }
            else
            {
                @namespaceUnderlined = StringTable.GetString0();
            }
            @namespaceUnderlined += typeIdentifier;
            // Runs before any suffix handling. A name with a keyword form therefore never reaches
            // the structural branches.
            if (TypeDisplayUtility.TryGetPrimitiveKeyword(@namespaceUnderlined, out var cache))
            {
                return cache;
            }
            else if (typeIdentifier.EndsWith('&'))
            {
                // The element part is converted by a recursive call, so a stacked marker such as a
                // by-ref pointer unwinds one marker per call.
                string elementIdentifier = typeIdentifier.Substring(0, typeIdentifier.Length - 1);
                return ToCodeString(@namespace, elementIdentifier) + StringTable.GetString472();
            }
            else if (typeIdentifier.EndsWith('*'))
            {
                string elementIdentifier = typeIdentifier.Substring(0, typeIdentifier.Length - 1);
                return ToCodeString(@namespace, elementIdentifier) + StringTable.GetString473();
            }
            else if (typeIdentifier.EndsWith(StringTable.GetString474(), StringComparison.Ordinal))
            {
                // normalType is the text before the first generic marker. typeArgs starts just
                // after the first opening marker and drops the last character, which leaves the
                // bracketed list of assembly-qualified arguments.
                int genericSymbolPos = typeIdentifier.IndexOf(StringTable.GetString475(), StringComparison.Ordinal);
                string normalType = typeIdentifier.Substring(0, genericSymbolPos);
                int typeArgStart = typeIdentifier.IndexOf(StringTable.GetString343(), StringComparison.Ordinal);
                typeArgStart++;
                string typeArgs = typeIdentifier.Substring(typeArgStart, typeIdentifier.Length - typeArgStart - 1);
                bool unsupported = false;
                // For this one namespace and name, the generic name and angle brackets are left
                // out. Only the first type argument is written, followed by '?'.
                if (@namespace == "System.Runtime.InteropServices" && normalType == "CollectionsMarshal.AsSpan")
                {
                    unsupported = true;
                }
                StringBuilder stringBuilder = new StringBuilder();
                if (!unsupported)
                {
                    stringBuilder.Append(normalType.Replace('+', '.'));
                    stringBuilder.Append('<');
                }
                // queueCheckStart counts bracket depth and starts at -1, so the opening bracket of
                // each argument brings it to 0. For "[A, x],[B[[C, y]], x]" the first argument
                // ends at the first ']' as "A, x". The second argument's inner brackets raise the
                // depth to 2 and drop it back to 0. Its final ']' at depth 0 yields "B[[C, y]],
                // x", which is converted recursively.
                int argStart = 0, argEnd = 0, queueCheckStart = -1, typeArgsCount = 0;
                string argAssembly = default, argNS = default, argType = default;
                for (int i = 0; i < typeArgs.Length; i++)
                {
                    if (typeArgs[i] == '[')
                    {
                        queueCheckStart++;
                        if (queueCheckStart == 0)
                        {
                            argEnd = argStart = i + 1;
                        }
                    }
                    else if (typeArgs[i] == ']')
                    {
                        if (queueCheckStart == 0)
                        {
                            string typeReference = typeArgs.Substring(argStart, i - argStart);
                            if (typeArgsCount != 0)
                            {
                                // Arguments after the first are preceded by a StringTable
                                // separator.
                                stringBuilder.Append(StringTable.GetString11());
                            }
                            // Each argument is split into assembly, namespace and type name. Only
                            // namespace and type feed the recursive call, so nested generics and
                            // arrays inside an argument follow the same rules.
                            Core.TypeNameResolver.SplitAssemblyQualifiedName(typeReference, out argAssembly, out argNS, out argType);
                            stringBuilder.Append(ToCodeString(argNS, argType));
                            if (unsupported)
                            {
                                // In the special case above, only the first argument is written
                                // and the loop stops.
                                break;
                            }
                            typeArgsCount++;
                        }
                        queueCheckStart--;
                    }
                }
                if (unsupported)
                {
                    stringBuilder.Append('?');
                }
                else
                {
                    stringBuilder.Append('>');
                }
                return stringBuilder.ToString();
            }
            else if (typeIdentifier.EndsWith(']'))
            {
                // Splits at the last '[', so "Foo[][,]" becomes element "Foo[]" plus rank "[,]".
                // The element then recurses to "Foo" plus "[]", which keeps jagged arrays in
                // order.
                int dimLeftOrNonGeneric = typeIdentifier.LastIndexOf('[');
                string elementIdentifier = typeIdentifier.Substring(0, dimLeftOrNonGeneric);
                return ToCodeString(@namespace, elementIdentifier) + typeIdentifier.Substring(dimLeftOrNonGeneric, typeIdentifier.Length - dimLeftOrNonGeneric);
            }
            else
            {
                typeIdentifier = typeIdentifier.Replace('+', '.');
                return typeIdentifier;
            }
        }

        /// <summary>
        /// Source-text form of an identifier's type. As ToCodeString shows, ordinary types come
        /// back without their namespace, while keyword types come back as their keyword.
        /// </summary>
        public static string GetQualifiedTypeName(TypeIdentifier typeIdentifier)
        {
            return ToCodeString(typeIdentifier.Namespace, typeIdentifier.TypeName);
        }

        /// <summary>
        /// Display name from the live reflected type, using TypeDisplayUtility for the type part
        /// after the display namespace and a StringTable separator.
        /// </summary>
        public static string GetDisplayTypeName(ReflectedType bridgedType)
        {
            return GeneratorUtility.GetDisplayNamespace(bridgedType.Namespace()) + StringTable.GetString298() + TypeDisplayUtility.GetTypeName(bridgedType, false);
        }

        /// <summary>
        /// Same layout as the ReflectedType overload, but the type part is rebuilt from the
        /// identifier through ToCodeString. It therefore works when only a cached identifier is
        /// available.
        /// </summary>
        public static string GetDisplayTypeName(TypeIdentifier typeIdentifier)
        {
            return GeneratorUtility.GetDisplayNamespace(typeIdentifier.Namespace) + StringTable.GetString298() + GetQualifiedTypeName(typeIdentifier);
        }

        /// <summary>
        /// Builds a readable signature from the live member. A MemberRecord starts with a
        /// StringTable prefix and the declaring type's display name. A special-name method that
        /// TryGetOperator recognises starts with another prefix and the operator text. Anything
        /// else starts with its name. Members that are MethodModelBase then get a parenthesised
        /// list of modifier, display type, separator and parameter name. The ScriptType suffix
        /// comes last. Null input returns null instead of throwing.
        /// </summary>
        public static string GetScriptSignature(MemberInfoBase bridgedMember, ScriptType scriptType)
        {
            if (bridgedMember is null)
            {
                return null;
            }

            // The builder is rented from StringBuilderPool and returned when the using block ends,
            // so ToString has to run inside the block.
            using (StringBuilderPool.Get(out StringBuilder stringBuilder))
            {
                if (bridgedMember is MemberRecord)
                {
                    stringBuilder.Append(StringTable.GetString478());
                    stringBuilder.Append(TypeDisplayUtility.GetTypeName(bridgedMember.GetDeclaringType(), false));
                }
                else
                {
                    if (bridgedMember is PropertyAccessor bridgedMethod && bridgedMethod.IsSpecialName() && GeneratorUtility.TryGetOperator(bridgedMember.GetName(), out string operatorString))
                    {
                        stringBuilder.Append(StringTable.GetString479());
                        stringBuilder.Append(operatorString);
                    }
                    else
                    {
                        stringBuilder.Append(bridgedMember.GetName());
                    }
                }
                if (bridgedMember is MethodModelBase bridgedMethodInfo)
                {
                    stringBuilder.Append('(');
                    int firstParameter = 0;
                    // When IsStatic() is true and the method carries ExtensionAttribute, the
                    // first parameter (the extended instance) is left out of the list. The
                    // separator is placed by comparing against firstParameter, not zero.
                    if (bridgedMethodInfo.IsStatic() && bridgedMethodInfo.HasCustomAttribute(typeof(ExtensionAttribute), false))
                    {
                        firstParameter = 1;
                    }
                    for (int i = firstParameter; i < bridgedMethodInfo.GetParameters().Count; i++)
                    {
                        if (i != firstParameter)
                        {
                            stringBuilder.Append(StringTable.GetString11());
                        }
                        ParameterModel bridgedParameter = bridgedMethodInfo.GetParameters()[i];
                        ParameterModifier parameterModifier = GetParameterModifier(bridgedParameter);
                        AppendParameterModifier(stringBuilder, parameterModifier);
                        string typeName = TypeDisplayUtility.GetTypeName(bridgedParameter.ParameterType, false);
                        stringBuilder.Append(typeName);
                        stringBuilder.Append(StringTable.GetString3());
                        stringBuilder.Append(bridgedParameter.Name);
                    }
                    stringBuilder.Append(')');
                }
                AppendScriptType(stringBuilder, scriptType);
                return stringBuilder.ToString();
            }
        }

        /// <summary>
        /// Same layout as GetScriptSignature, but built from a cached MemberIdentifier, so no
        /// reflected member is needed. Types come from GetQualifiedTypeName, and no leading
        /// parameter is ever skipped. The ScriptType suffix is added only for identifiers deriving
        /// from FieldIdentifierBase. Await and Invoke signatures from here therefore carry no
        /// suffix.
        /// </summary>
        public static string GetMemberSignature(MemberIdentifier memberIdentifier, ScriptType scriptType)
        {
            using (StringBuilderPool.Get(out StringBuilder stringBuilder))
            {
                if (memberIdentifier is ConstructorIdentifier)
                {
                    stringBuilder.Append(StringTable.GetString478());
                    string typeName = GetQualifiedTypeName(memberIdentifier.DeclaringType);
                    stringBuilder.Append(typeName);
                }
                else
                {
                    if (memberIdentifier is MethodIdentifier methodIdentifier && methodIdentifier.IsSpecialName && GeneratorUtility.TryGetOperator(memberIdentifier.Name, out string operatorString))
                    {
                        stringBuilder.Append(StringTable.GetString479());
                        stringBuilder.Append(operatorString);
                    }
                    else
                    {
                        stringBuilder.Append(memberIdentifier.Name);
                    }
                }
                if (memberIdentifier is FieldIdentifierBase)
                {
                    AppendScriptType(stringBuilder, scriptType);
                }
                else if (memberIdentifier is MethodIdentifierBase methodIdentifierBase)
                {
                    stringBuilder.Append('(');
                    for (int i = 0; i < methodIdentifierBase.Parameters.Length; i++)
                    {
                        if (i != 0)
                        {
                            stringBuilder.Append(StringTable.GetString11());
                        }
                        ParameterIdentifier parameter = methodIdentifierBase.Parameters[i];
                        AppendParameterModifier(stringBuilder, parameter.Modifier);
                        string typeName = GetQualifiedTypeName(parameter.ParameterType);
                        stringBuilder.Append(typeName);
                        stringBuilder.Append(StringTable.GetString3());
                        stringBuilder.Append(parameter.Name);
                    }
                    stringBuilder.Append(')');
                }
                return stringBuilder.ToString();
            }
        }

        /// <summary>
        /// Plain concatenation of StringTable fragments around scriptName, which appears twice, and
        /// GeneratorAssemblyName. Nothing in scriptName is checked or escaped.
        /// </summary>
        public static string GetGeneratedAssemblyName(string scriptName)
        {
            return StringTable.GetString480() + scriptName + StringTable.GetString2() + scriptName + StringTable.GetString298() + GeneratorAssemblyName + StringTable.GetString481();
        }

        /// <summary>
        /// Maps an assembly name to the reference string an asmdef uses for it. CompilationPipeline
        /// gives the asmdef path, AssetDatabase gives that asset's GUID, and CompilationPipeline
        /// converts the GUID into reference form. An assembly without an asmdef returns null, and
        /// PatchAssemblyReferenceList then falls back to a precompiled reference.
        /// </summary>
        public static string GetAssemblyGuid(string assemblyName)
        {
            string asmdefFilePath = CompilationPipeline.GetAssemblyDefinitionFilePathFromAssemblyName(assemblyName);
            if (asmdefFilePath is null)
            {
                return null;
            }
            string guid = AssetDatabase.AssetPathToGUID(asmdefFilePath);
            string assemblyReference = CompilationPipeline.GUIDToAssemblyDefinitionReferenceGUID(guid);
            return assemblyReference;
        }

        /// <summary>
        /// Writes three assets in this order: the asmdef, the rsp file and the serialized
        /// GeneratorFile, each imported right after writing. References start with one asmdef and
        /// one precompiled DLL named in StringTable. Each script's declaring assembly is added
        /// next, then every assembly that one references. Each is added through its asmdef GUID
        /// when it has one, otherwise as a precompiled DLL name.
        /// </summary>
        public static void WriteScriptAssembly(string generatedOutPath, string assemblyName, List<ScriptBase> scripts)
        {
            AssemblyReferenceSet referencesCache;
            string folderPath = FilePathUtility.GetParentDirectory(generatedOutPath);
            // The parent folder of generatedOutPath also receives the rsp file and, when no asmdef
            // exists yet, the new asmdef.
            if (!System.IO.Directory.Exists(folderPath)) System.IO.Directory.CreateDirectory(folderPath);
            // An asmdef already registered for this assembly name is overwritten at its current
            // path. Only when none exists is a new one placed next to the output file.
            string fullAsmdefPath = CompilationPipeline.GetAssemblyDefinitionFilePathFromAssemblyName(assemblyName);
            if (fullAsmdefPath is null)
            {
                fullAsmdefPath = FilePathUtility.CombinePaths(folderPath, assemblyName + StringTable.GetString482());
            }
            // Sets are used so that references shared by many scripts appear once in the asmdef.
            referencesCache.assemblyReferences = new HashSet<string> { GetAssemblyGuid(StringTable.GetString483()) };
            referencesCache.precompiledReferences = new HashSet<string> { StringTable.GetString484() };
            foreach (ScriptBase script in scripts)
            {
                string referenceAssemblyName = script.Member.DeclaringType.AssemblyName;
                PatchAssemblyReferenceList(referenceAssemblyName, ref referencesCache);
                try
                {
                    // Loading by name lets the generated assembly also reference its dependencies.
                    // Any failure in the load or the listing is swallowed, and that script then
                    // adds only its declaring assembly.
                    System.Reflection.Assembly assembly = System.Reflection.Assembly.Load(referenceAssemblyName);
                    foreach (System.Reflection.AssemblyName additionalAssemblies in assembly.GetReferencedAssemblies())
                    {
                        PatchAssemblyReferenceList(additionalAssemblies.Name, ref referencesCache);
                    }
                }
                catch { }
            }
            CustomScriptAssemblyData asmdef = new CustomScriptAssemblyData
            {
                name = assemblyName,
                autoReferenced = false,
                references = referencesCache.assemblyReferences.ToArray()
            };
            if (referencesCache.precompiledReferences.Count > 0)
            {
                // With overrideReferences on, Unity uses only the precompiled DLLs listed in
                // precompiledReferences instead of all of them.
                asmdef.overrideReferences = true;
                asmdef.precompiledReferences = referencesCache.precompiledReferences.ToArray();
            }
            string json = CustomScriptAssemblyData.ToJson(asmdef);
            System.IO.File.WriteAllText(fullAsmdefPath, json);
            AssetDatabase.ImportAsset(fullAsmdefPath);
            string rspPath = FilePathUtility.CombinePaths(folderPath, StringTable.GetString485());
            // The rsp file is written only when missing, so changes to an existing one survive
            // regeneration.
            if (!System.IO.File.Exists(rspPath))
            {
                System.IO.File.WriteAllText(rspPath, StringTable.GetString486());
                AssetDatabase.ImportAsset(rspPath);
            }
            GeneratorFile generatorFile = new GeneratorFile
            {
                Scripts = scripts.ToArray()
            };
            // The output file is fully replaced with the serialized scripts passed in. Scripts
            // left out of the list disappear from it.
            string CSContent = generatorFile.Serialize();
            System.IO.File.WriteAllText(generatedOutPath, CSContent);
            AssetDatabase.ImportAsset(generatedOutPath);
        }

        /// <summary>
        /// Null or empty text becomes a StringTable default. Any other text is returned unchanged.
        /// </summary>
        public static string DefaultIfEmpty(string deprecatedReason)
        {
            if (string.IsNullOrEmpty(deprecatedReason))
            {
                return StringTable.GetString487();
            }
            return deprecatedReason;
        }

        /// <summary>
        /// Reads ObsoleteAttribute constructor arguments by position: the first is the message and
        /// the second is the error flag. With no arguments, message is null and isError is false.
        /// With only a message, isError is false. It returns false only when the attribute is
        /// absent, and both outputs are cleared in that case. Inherited attributes are not
        /// considered.
        /// </summary>
        public static bool TryGetObsoleteInfo(ReflectedType bridgedType, out string message, out bool isError)
        {
            var obsoleteAttribute = bridgedType.GetCustomAttribute(typeof(ObsoleteAttribute), false);
            if (obsoleteAttribute is null)
            {
                message = null;
                isError = false;
                return false;
            }
            if (obsoleteAttribute.GetArguments().Count > 0)
            {
                message = (string)obsoleteAttribute.GetArguments()[0].GetValue();
            }
            else
            {
                message = null;
            }
            if (obsoleteAttribute.GetArguments().Count > 1)
            {
                isError = (bool)obsoleteAttribute.GetArguments()[1].GetValue();
            }
            else
            {
                isError = false;
            }
            return true;
        }

        /// <summary>
        /// Member counterpart of the type overload, with the same handling of positional arguments
        /// and the same defaults.
        /// </summary>
        public static bool TryGetObsoleteInfo(MemberInfoBase bridgedMember, out string message, out bool isError)
        {
            var obsoleteAttribute = bridgedMember.GetCustomAttribute(typeof(ObsoleteAttribute), false);
            if (obsoleteAttribute is null)
            {
                message = null;
                isError = false;
                return false;
            }
            if (obsoleteAttribute.GetArguments().Count > 0)
            {
                message = (string)obsoleteAttribute.GetArguments()[0].GetValue();
            }
            else
            {
                message = null;
            }
            if (obsoleteAttribute.GetArguments().Count > 1)
            {
                isError = (bool)obsoleteAttribute.GetArguments()[1].GetValue();
            }
            else
            {
                isError = false;
            }
            return true;
        }

        /// <summary>
        /// Two assembly group names from StringTable are excluded. CreateMemberCatalog skips those
        /// groups, and FindTypeInCache drops types found in them. The match is an exact,
        /// case-sensitive comparison.
        /// </summary>
        public static bool IsSkippedAssembly(string groupName)
        {
            return groupName == StringTable.GetString488() || groupName == StringTable.GetString489();
        }

        /// <summary>
        /// Icons depend on member kind and IsStatic(). Fields and properties used as events share
        /// the event icons. Extension methods get their own icon whatever IsStatic() returns. An
        /// unknown member kind returns null.
        /// </summary>
        public static Texture2D GetScriptIcon(MemberInfoBase bridgedMember, ScriptType scriptType)
        {
            if (bridgedMember is null)
            {
                // A null member has its own icon. This differs from an unknown member kind, which
                // gets null.
                return MemberIcons.NullMemberIcon;
            }
            if (bridgedMember is FieldRecord bridgedField)
            {
                if (scriptType == ScriptType.Event)
                {
                    return bridgedField.IsStatic() ? MemberIcons.MemberKindSevenIcon : MemberIcons.MemberKindThreeIcon;
                }
                else
                {
                    return bridgedField.IsStatic() ? MemberIcons.MemberKindFiveIcon : MemberIcons.MemberKindOneIcon;
                }
            }
            else if (bridgedMember is PropertyDescriptor bridgedProperty)
            {
                if (scriptType == ScriptType.Event)
                {
                    return bridgedProperty.IsStatic() ? MemberIcons.MemberKindSevenIcon : MemberIcons.MemberKindThreeIcon;
                }
                else
                {
                    return bridgedProperty.IsStatic() ? MemberIcons.MemberKindSixIcon : MemberIcons.MemberKindTwoIcon;
                }
            }
            else if (bridgedMember is MethodModelBase bridgedMethod)
            {
                // The extension check runs before the IsStatic check. Extension methods are
                // static, so checking IsStatic first would give them the static method icon.
                if (bridgedMethod.HasCustomAttribute(typeof(ExtensionAttribute), false))
                {
                    return MemberIcons.MemberKindEightIcon;
                }
                return bridgedMethod.IsStatic() ? MemberIcons.MemberKindFourIcon : MemberIcons.MemberKindZeroIcon;
            }
            else if (bridgedMember is EventRecord bridgedEvent)
            {
                return bridgedEvent.IsStatic() ? MemberIcons.MemberKindSevenIcon : MemberIcons.MemberKindThreeIcon;
            }
            return null;
        }

        /// <summary>
        /// Resolves the delegate type behind a field or property used as an event. For types
        /// matching UnityEventBase, it walks up through BaseType() to the first class declaring a
        /// method with a given StringTable name. That method's first parameter type becomes the
        /// candidate. The candidate, or the original type, is returned only when it matches
        /// Delegate. Otherwise the result is null, which CollectMembers treats as "not an event".
        /// </summary>
        public static ReflectedType GetEventDelegateType(ReflectedType eventType)
        {
            if (Metadata.TypeExtensions.MatchesModel(typeof(UnityEngine.Events.UnityEventBase), eventType))
            {
                PropertyAccessor addMethodInfo = null;
                // Both breaks are needed. They stop at the most derived class that has a matching
                // method, so a base class cannot replace the match.
                for (ReflectedType type = eventType; type != null; type = type.BaseType())
                {
                    foreach (PropertyAccessor method in type.GetMethods())
                    {
                        if (method.GetName() == StringTable.GetString490())
                        {
                            addMethodInfo = method;
                            break;
                        }
                    }
                    if (addMethodInfo != null)
                    {
                        break;
                    }
                }
                if (addMethodInfo != null)
                {
                    // If the found method has no parameters, eventType stays the UnityEvent type.
                    // That type does not match Delegate, so the method returns null.
                    var param = addMethodInfo.GetParameters().FirstOrDefault();
                    if (param is not null)
                    {
                        eventType = param.ParameterType;
                    }
                }
            }
            if (Metadata.TypeExtensions.MatchesModel(typeof(Delegate), eventType))
            {
                return eventType;
            }
            return null;
        }

        /// <summary>
        /// Returns the first method of a delegate type whose name equals a StringTable name.
        /// Non-delegates, or delegates without that method in the list, give null. Callers read the
        /// delegate's signature from the returned method.
        /// </summary>
        public static PropertyAccessor GetDelegateInvokeMethod(ReflectedType eventType)
        {
            if (!Metadata.TypeExtensions.MatchesModel(typeof(Delegate), eventType))
            {
                return null;
            }
            foreach (PropertyAccessor method in eventType.GetMethods())
            {
                if (method.GetName() == StringTable.GetString404())
                {
                    return method;
                }
            }
            return null;
        }

        /// <summary>
        /// A delegate qualifies when its method is found, its signature passes IsLegalSignature, it
        /// returns void or has no return parameter, and it has no out parameter. Ref and in
        /// parameters are allowed, because only IsOut together with a by-ref type rejects. A
        /// delegate whose method returns int gives false even if every parameter is fine.
        /// </summary>
        public static bool IsSimpleVoidDelegate(ReflectedType eventType)
        {
            PropertyAccessor delMethodInfo = GetDelegateInvokeMethod(eventType);
            if (delMethodInfo is null)
            {
                return false;
            }
            else if (!IsLegalSignature(delMethodInfo))
            {
                return false;
            }
            else if (delMethodInfo.GetReturnParameter() is not null && delMethodInfo.GetReturnParameter().ParameterType.FullName() != typeof(void).FullName)
            {
                return false;
            }
            else
            {
                foreach (ParameterModel parameter in delMethodInfo.GetParameters())
                {
                    if (parameter.IsOut && parameter.ParameterType.IsByReference())
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Reverse of CreateScript's choice: maps each script class back to its ScriptType. The
        /// checks use "is", so a class deriving from one of these types takes the ScriptType of the
        /// first base listed. Any other script throws ArgumentException.
        /// </summary>
        public static ScriptType GetScriptType(ScriptBase script)
        {
            if (script is GetPropertyScript)
            {
                return ScriptType.Get;
            }
            else if (script is SetPropertyScript)
            {
                return ScriptType.Set;
            }
            else if (script is NewInstanceScript)
            {
                return ScriptType.NewInstance;
            }
            else if (script is InvokeMethodScript)
            {
                return ScriptType.Invoke;
            }
            else if (script is EventScript)
            {
                return ScriptType.Event;
            }
            else if (script is TweenScript)
            {
                return ScriptType.Tween;
            }
            else if (script is AwaitScript)
            {
                return ScriptType.Await;
            }
            throw new ArgumentException(string.Format(StringTable.GetString463(), script));
        }

        /// <summary>
        /// Finds the constructed form of a generic definition on bridgedType. For an interface
        /// definition, bridgedType itself is returned when it is a constructed form of it.
        /// Otherwise the interface list is searched for a match. For a class definition,
        /// bridgedType and then its bases are checked, so a class deriving from List&lt;int&gt;
        /// yields List&lt;int&gt; for typeof(List&lt;&gt;). With foundInParent false, only the
        /// first step is examined. No match gives null.
        /// </summary>
        internal static ReflectedType FindGenericBaseType(ReflectedType bridgedType, Type @interface, bool foundInParent = true)
        {
            if (@interface == null)
            {
                throw new ArgumentNullException(nameof(@interface));
            }
            // A closed generic type here would never equal the GenericTypeDefinition() of a
            // constructed type, so it is rejected up front.
            if (!@interface.IsGenericTypeDefinition)
            {
                throw new ArgumentException("The type must be a generic definition!", nameof(@interface));
            }

            if (@interface.IsInterface && bridgedType.IsInterface() && bridgedType.IsGenericType() && bridgedType.GenericTypeDefinition().SystemType() == @interface)
            {
                return bridgedType;
            }
            else
            {
                for (var bt = bridgedType; bt != null; bt = bt.BaseType())
                {
                    if (@interface.IsInterface)
                    {
                        foreach (ReflectedType interfaceType in bridgedType.Interfaces())
                        {
                            if (interfaceType.IsGenericType() && interfaceType.GenericTypeDefinition().SystemType() == @interface)
                            {
                                return interfaceType;
                            }
                        }
                    }
                    else
                    {
                        if (bt.IsGenericType() && bt.GenericTypeDefinition().SystemType() == @interface)
                        {
                            return bt;
                        }
                    }

                    if (!foundInParent)
                        break;
                }
                return null;
            }
        }

        /// <summary>
        /// Type arguments of the match found by FindGenericBaseType, for example a one-item list
        /// with int for List&lt;int&gt;. No match gives null, not an empty list.
        /// </summary>
        internal static IReadOnlyList<ReflectedType> GetGenericArguments(ReflectedType bridgedType, Type @interface, bool foundInParent = true)
        {
            ReflectedType ibt = FindGenericBaseType(bridgedType, @interface, foundInParent);
            if (ibt != null)
            {
                return ibt.GenericArguments();
            }
            return null;
        }

        /// <summary>
        /// First type argument of the match, or null when there is no match or the match has no
        /// arguments.
        /// </summary>
        internal static ReflectedType GetFirstGenericArgument(ReflectedType bridgedType, Type @interface, bool foundInParent = true)
        {
            IReadOnlyList<ReflectedType> parameters = GetGenericArguments(bridgedType, @interface, foundInParent);
            if (parameters is not null && parameters.Count > 0)
            {
                return parameters[0];
            }
            return null;
        }

        /// <summary>
        /// On the first call, scans every type in every assembly group of the MetadataCache reached
        /// through the argument. Each concrete, non-obsolete Interpolator&lt;&gt; implementation is
        /// recorded under its first generic argument, so an implementation of
        /// Interpolator&lt;float&gt; is listed under float. Later calls only look up that table, so
        /// the first call decides its content for good. Null and pointer types, and types with no
        /// interpolator, return an empty array, never null.
        /// </summary>
        public static IReadOnlyList<ReflectedType> GetInterpolatorTypes(ReflectedType type)
        {
            if (type == null || type.IsPointer())
            {
                return Array.Empty<ReflectedType>();
            }
            if (interpolatorValueTypes is null)
            {
                interpolatorValueTypes = new Dictionary<ReflectedType, IReadOnlyList<ReflectedType>>();
                Dictionary<ReflectedType, List<ReflectedType>> caches = new Dictionary<ReflectedType, List<ReflectedType>>();
                MetadataCache metadataCache = type.GetMetadataCache();
                var assemblyGroups = metadataCache.GetAssemblies();
                for (int j = 0; j < assemblyGroups.Count; j++)
                {
                    var assemblyBridgedTypes = assemblyGroups[j].GetTypes();
                    for (int i = 0; i < assemblyBridgedTypes.Count; i++)
                    {
                        var bridgedType = assemblyBridgedTypes[i];
                        // Types with IsAbstract() or ObsoleteAttribute are never offered as
                        // interpolators.
                        if (bridgedType.IsAbstract() || bridgedType.HasCustomAttribute(typeof(ObsoleteAttribute), false))
                        {
                            continue;
                        }
                        if (LogicToolkit.TypeUtility.IsImplementedTo(typeof(Interpolator<>), bridgedType.SystemType()))
                        {
                            var firstParameter = GetFirstGenericArgument(bridgedType, typeof(Interpolator<>), true);
                            if (!caches.TryGetValue(firstParameter, out var list))
                            {
                                list = new List<ReflectedType>();
                                caches.Add(firstParameter, list);
                            }
                            list.Add(bridgedType);
                        }
                    }
                }
                // The lists are copied into arrays before storing, so the mutable lists used while
                // scanning are never handed out.
                foreach (var kv in caches)
                {
                    interpolatorValueTypes.Add(kv.Key, kv.Value.ToArray());
                }
            }
            if (!interpolatorValueTypes.TryGetValue(type, out var readonlyList))
            {
                return Array.Empty<ReflectedType>();
            }
            return readonlyList;
        }

        /// <summary>
        /// Used by CollectMembers to decide whether a member also gets a Tween entry. It is true
        /// only when at least one interpolator is recorded for the exact type.
        /// </summary>
        public static bool HasInterpolators(ReflectedType type)
        {
            IReadOnlyList<ReflectedType> list = GetInterpolatorTypes(type);
            return list is not null && list.Count > 0;
        }

        /// <summary>
        /// First looks up the full name in the exact assembly the identifier names. If that fails,
        /// FindType is tried with assembly, namespace and type name, with a null namespace replaced
        /// by a StringTable default. A hit from a skipped assembly is dropped. fromAllAssemblyGroup
        /// is true only when the fallback found the type.
        /// </summary>
        public static ReflectedType FindTypeInCache(MetadataCache metadataCache, TypeIdentifier typeIdentifier, out bool fromAllAssemblyGroup)
        {
            fromAllAssemblyGroup = false;
            ReflectedType bridgedType = metadataCache.FindTypeInAssembly(typeIdentifier.FullName, typeIdentifier.AssemblyName);
            if (bridgedType == null)
            {
                bridgedType = metadataCache.FindType(typeIdentifier.AssemblyName, typeIdentifier.Namespace ?? StringTable.GetString0(), typeIdentifier.TypeName);
                if (bridgedType != null && IsSkippedAssembly(bridgedType.Assembly().GetName()))
                {
                    bridgedType = null;
                }
                fromAllAssemblyGroup = bridgedType != null;
            }
            return bridgedType;
        }

        /// <summary>
        /// The lock makes concurrent first callers share one task. The task is never reset, so the
        /// catalog reflects the metadata at the first call, and a faulted task stays faulted for
        /// every later caller.
        /// </summary>
        public static Task<ScriptKey[]> GetMemberCatalogAsync()
        {
            lock (memberCatalogLock)
            {
                if (memberCatalogTask == null)
                {
                    memberCatalogTask = CreateMemberCatalogAsync();
                }
            }
            return memberCatalogTask;
        }

        /// <summary>
        /// Loading the metadata is awaited first. The continuation then moves to a background
        /// thread through Unity's Awaitable, so the long walk in CreateMemberCatalog runs off the
        /// calling thread.
        /// </summary>
        private static async Task<ScriptKey[]> CreateMemberCatalogAsync()
        {
            MetadataCache metadataCache = await MetadataCache.LoadAsync();
            await Awaitable.BackgroundThreadAsync();
            return CreateMemberCatalog(metadataCache);
        }

        /// <summary>
        /// A method counts as async when its return type is awaitable according to
        /// TryGetAwaitResultType. A method returning void, or lacking a return parameter, also
        /// counts when it carries AsyncStateMachineAttribute, as async void methods do.
        /// CollectMembers uses this to choose Await over Invoke. A plain void method without the
        /// attribute stays Invoke.
        /// </summary>
        public static bool IsAsyncMethod(PropertyAccessor bridgedMethod)
        {
            ReflectedType returnType = bridgedMethod.GetReturnParameter()?.ParameterType;
            if (TryGetAwaitResultType(returnType, out _))
            {
                return true;
            }
            else if ((returnType == null || returnType.SystemType() == typeof(void)) && bridgedMethod.HasCustomAttribute(typeof(AsyncStateMachineAttribute), false))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Types matching AsyncOperation count as awaitable and report themselves as the result.
        /// Otherwise the type and then its bases are tried in order. A type with an awaiter reports
        /// the awaiter's result type, and failing that the cache's extension method lookup may
        /// supply one. The first hit wins. A hit can still report a null result, which
        /// HasTypeCompatibleAccessor allows for. No hit gives false with a null result.
        /// </summary>
        private static bool TryGetAwaitResultType(ReflectedType bridgedType, out ReflectedType resultType)
        {
            if (bridgedType == null)
            {
                resultType = null;
                return false;
            }
            if (Metadata.TypeExtensions.MatchesModel(typeof(AsyncOperation), bridgedType))
            {
                resultType = bridgedType;
                return true;
            }
            MetadataCache metadataCache = bridgedType.GetMetadataCache();
            for (ReflectedType type = bridgedType; type != null; type = type.BaseType())
            {
                if (type.HasAwaiterType())
                {
                    resultType = type.GetAwaiterType().GetAwaiterResultType();
                    return true;
                }
                if (metadataCache.TryGetExtensionMethod(type, out resultType))
                {
                    return true;
                }
            }
            resultType = null;
            return false;
        }

        /// <summary>
        /// Walks every assembly group except the skipped ones, and every non-null type in each,
        /// appending ScriptKeys through CollectMembers. The array keeps the cache's group and type
        /// order, with nested types right after their outer type.
        /// </summary>
        private static ScriptKey[] CreateMemberCatalog(MetadataCache metadataCache)
        {
            List<ScriptKey> ret = new List<ScriptKey>();
            foreach (var group in metadataCache.GetAssemblies())
            {
                if (IsSkippedAssembly(group.GetName()))
                {
                    continue;
                }
                var bridgedTypes = group.GetTypes();
                foreach (var bridgedTypeForEach in bridgedTypes)
                {
                    if (bridgedTypeForEach == null)
                        continue;
                    CollectMembers(bridgedTypeForEach, ret);
                }
            }
            return ret.ToArray();
        }

        /// <summary>
        /// Rejects void and by-ref-like types, for which IsValueType() and IsByRefLikeAttribute are
        /// both present, as declaring types.
        /// </summary>
        private static bool IsLegalDeclaringType(ReflectedType bridgedType)
        {
            if (bridgedType.FullName() == typeof(void).FullName ||
                (bridgedType.IsValueType() && bridgedType.HasCustomAttribute(typeof(IsByRefLikeAttribute), false)))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same by-ref-like rejection as IsLegalDeclaringType, plus any type for which
        /// IsPointer() is true. This is used for value, parameter and return types.
        /// </summary>
        private static bool IsLegalType(ReflectedType bridgedType)
        {
            if (bridgedType.IsPointer() ||
                (bridgedType.IsValueType() && bridgedType.HasCustomAttribute(typeof(IsByRefLikeAttribute), false)))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Every parameter type must pass IsLegalType, and for PropertyAccessor members the return
        /// type must pass too. IsLegalType does not reject void, so void methods are still legal
        /// here. A missing return parameter is not checked.
        /// </summary>
        private static bool IsLegalSignature(MethodModelBase bridgedMethod)
        {
            foreach (ParameterModel parameter in bridgedMethod.GetParameters())
            {
                if (!IsLegalType(parameter.ParameterType))
                {
                    return false;
                }
            }
            if (bridgedMethod is PropertyAccessor accessor)
            {
                if (accessor.GetReturnParameter() != null && !IsLegalType(accessor.GetReturnParameter().ParameterType))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Adds one ScriptKey per usable member and script kind of bridgedType, then recurses into
        /// nested types. A type is skipped when it is generic, an enum, obsolete, marked with
        /// IgnoreGeneratorAttribute (inherited markers included), a delegate, void or by-ref-like.
        /// Because the early return also skips the recursion, nested types of a skipped type are
        /// never visited.
        /// </summary>
        private static void CollectMembers(ReflectedType bridgedType, List<ScriptKey> ret)
        {
            if (bridgedType.IsGenericType() ||
                bridgedType.IsEnum() ||
                bridgedType.HasCustomAttribute(typeof(ObsoleteAttribute), false) ||
                bridgedType.HasCustomAttribute(typeof(IgnoreGeneratorAttribute), true) ||
                Metadata.TypeExtensions.MatchesModel(typeof(Delegate), bridgedType) ||
                !IsLegalDeclaringType(bridgedType))
            {
                return;
            }
            foreach (FieldRecord bridgedField in bridgedType.GetFields())
            {
                if (bridgedField.HasCustomAttribute(typeof(ObsoleteAttribute), false) || bridgedField.HasCustomAttribute(typeof(IgnoreGeneratorAttribute), false))
                {
                    continue;
                }
                // A field whose type resolves to a delegate is offered only as Event, never as Get
                // or Set. If that delegate is not a simple void delegate, the field produces
                // nothing.
                var fieldEventType = GetEventDelegateType(bridgedField.FieldType);
                if (fieldEventType != null)
                {
                    if (IsSimpleVoidDelegate(fieldEventType))
                    {
                        ret.Add(new(bridgedField, ScriptType.Event));
                    }
                }
                else
                {
                    // Fields of generic type, such as a List<int> field, and fields of pointer or
                    // by-ref-like type get no entries at all.
                    if (bridgedField.FieldType.IsGenericType() || !IsLegalType(bridgedField.FieldType))
                    {
                        continue;
                    }
                    // set candidates
                    if (!bridgedField.IsInitOnly && !bridgedField.IsLiteral)
                    {
                        ret.Add(new(bridgedField, ScriptType.Set));
                        // Tween also needs the declaring type to be a value type or the member to
                        // report IsStatic(), and the value type must have at least one
                        // interpolator.
                        if ((bridgedType.IsValueType() || bridgedField.IsStatic()) && HasInterpolators(bridgedField.FieldType))
                        {
                            ret.Add(new(bridgedField, ScriptType.Tween));
                        }
                    }
                    // get candidates
                    ret.Add(new(bridgedField, ScriptType.Get));
                }
            }
            foreach (PropertyDescriptor bridgedProperty in bridgedType.GetProperties())
            {
                if (bridgedProperty.HasCustomAttribute(typeof(ObsoleteAttribute), false) || bridgedProperty.HasCustomAttribute(typeof(IgnoreGeneratorAttribute), false))
                {
                    continue;
                }
                // set candidates
                bool setLegal = bridgedProperty.CanWrite() && bridgedProperty.GetSetMethod() is PropertyAccessor setMethod && !setMethod.HasCustomAttribute(typeof(ObsoleteAttribute), false);
                // get candidates
                bool getLegal = bridgedProperty.CanRead() && bridgedProperty.GetGetMethod() is PropertyAccessor getMethod && !getMethod.HasCustomAttribute(typeof(ObsoleteAttribute), false);

                var propertyEventType = GetEventDelegateType(bridgedProperty.GetPropertyType());
                if (propertyEventType != null)
                {
                    // Properties whose type matches UnityEventBase need only getLegal. Other
                    // delegate-typed properties need both getLegal and setLegal. A get-only
                    // UnityEvent property qualifies, but a get-only Action property does not.
                    if ((Metadata.TypeExtensions.MatchesModel(typeof(UnityEngine.Events.UnityEventBase), bridgedProperty.GetPropertyType()) ? getLegal : setLegal && getLegal) && IsSimpleVoidDelegate(propertyEventType))
                    {
                        ret.Add(new(bridgedProperty, ScriptType.Event));
                    }
                }
                else
                {
                    if (bridgedProperty.GetPropertyType().IsGenericType() || !IsLegalType(bridgedProperty.GetPropertyType()))
                    {
                        continue;
                    }
                    if (setLegal)
                    {
                        ret.Add(new(bridgedProperty, ScriptType.Set));
                    }
                    if (getLegal)
                    {
                        ret.Add(new(bridgedProperty, ScriptType.Get));
                    }
                    // Unlike fields, where a writable field is enough, a property gets Tween only
                    // when both accessors are usable.
                    if (setLegal && getLegal)
                    {
                        if ((bridgedType.IsValueType() || bridgedProperty.IsStatic()) && HasInterpolators(bridgedProperty.GetPropertyType()))
                        {
                            ret.Add(new(bridgedProperty, ScriptType.Tween));
                        }
                    }
                }
            }
            // constructor candidates
            if (!bridgedType.IsAbstract() && !bridgedType.Equals(typeof(UnityEngine.Object)) &&
                !Metadata.TypeExtensions.MatchesModel(typeof(Component), bridgedType) && !Metadata.TypeExtensions.MatchesModel(typeof(ScriptableObject), bridgedType) &&
                !bridgedType.IsPrimitive())
            {
                foreach (MemberRecord bridgedConstructor in bridgedType.GetConstructors())
                {
                    // Constructors for which IsStatic() is true are skipped.
                    if (bridgedConstructor.IsStatic() || bridgedConstructor.HasCustomAttribute(typeof(ObsoleteAttribute), false) || bridgedConstructor.HasCustomAttribute(typeof(IgnoreGeneratorAttribute), false) ||
                        !IsLegalSignature(bridgedConstructor))
                    {
                        continue;
                    }
                    ret.Add(new(bridgedConstructor, ScriptType.NewInstance));
                }
            }
            // method candidates
            foreach (PropertyAccessor bridgedMethod in bridgedType.GetMethods())
            {
                // Generic method definitions cannot be called without type arguments, so they are
                // skipped, as are obsolete, ignored and illegal signatures.
                if (bridgedMethod.HasGenericParameters() || bridgedMethod.HasCustomAttribute(typeof(ObsoleteAttribute), false) || bridgedMethod.HasCustomAttribute(typeof(IgnoreGeneratorAttribute), false) ||
                !IsLegalSignature(bridgedMethod))
                {
                    continue;
                }
                // Special-name methods are kept only when TryGetOperator recognises the name.
                // Other special-name methods, such as accessor methods, are left to the property
                // and event loops.
                if (bridgedMethod.IsSpecialName() && !GeneratorUtility.TryGetOperator(bridgedMethod.GetName(), out _))
                {
                    continue;
                }
                // A method gets exactly one entry. An awaitable method becomes Await and no Invoke
                // entry.
                ScriptType scriptType = IsAsyncMethod(bridgedMethod) ? ScriptType.Await : ScriptType.Invoke;
                ret.Add(new(bridgedMethod, scriptType));
            }
            // event candidates
            foreach (EventRecord bridgedEvent in bridgedType.GetEvents())
            {
                if (bridgedEvent.HasCustomAttribute(typeof(ObsoleteAttribute), false) || bridgedEvent.HasCustomAttribute(typeof(IgnoreGeneratorAttribute), false))
                {
                    continue;
                }
                // Events use their handler type directly. There is no UnityEvent unwrapping here,
                // unlike fields and properties.
                var eventHandlerType = bridgedEvent.EventHandlerType;
                if (IsSimpleVoidDelegate(eventHandlerType))
                {
                    ret.Add(new(bridgedEvent, ScriptType.Event));
                }
            }
            // Members of each entry from NestedTypes() are collected in turn, with the same
            // filters.
            foreach (ReflectedType nestedBridgedType in bridgedType.NestedTypes())
            {
                CollectMembers(nestedBridgedType, ret);
            }
        }

        /// <summary>
        /// Computed once and cached. Only player assemblies that use the generator analyzer are
        /// listed, each with the first additional file whose name is valid for that assembly.
        /// </summary>
        public static IReadOnlyList<AssemblyInfo> GetAnalyzerAssemblies()
        {
            if (analyzerAssemblies == null)
            {
                List<AssemblyInfo> assemblies = new List<AssemblyInfo>();
                // Only assemblies from AssemblyRegistry.GetPlayerAssemblies are considered, and
                // each is kept only if the generator analyzer is among its Roslyn analyzers.
                foreach (UnityEditor.Compilation.Assembly assembly in AssemblyRegistry.GetPlayerAssemblies())
                {
                    if (!HasGeneratorAnalyzer(assembly.compilerOptions.RoslynAnalyzerDllPaths))
                    {
                        continue;
                    }
                    foreach (string additionalFilePath in assembly.compilerOptions.RoslynAdditionalFilePaths)
                    {
                        string fileName = System.IO.Path.GetFileName(additionalFilePath);
                        if (GeneratorFile.IsValidFileName(fileName, assembly.name))
                        {
                            assemblies.Add(new AssemblyInfo(assembly.name, additionalFilePath, false));
                            break;
                        }
                    }
                }
                // The list is never refreshed, so assemblies added later do not show up while this
                // static field holds its value.
                analyzerAssemblies = assemblies;
            }
            return analyzerAssemblies;
        }

        /// <summary>
        /// Compares only file names, so the analyzer DLL can sit in any folder. The expected name
        /// is generatorAssemblyName plus a StringTable suffix, compared with case-sensitive
        /// equality.
        /// </summary>
        public static bool HasGeneratorAnalyzer(string[] analyzerPaths)
        {
            foreach (string analyzerPath in analyzerPaths)
            {
                if (System.IO.Path.GetFileName(analyzerPath) == GeneratorFile.generatorAssemblyName + StringTable.GetString493())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Chooses the runtime component class for a script. Get and Invoke on a bool-returning
        /// member give EvaluateComponent, and Event gives EventComponent. Await and Tween give
        /// TaskComponent, and the other kinds give ActionComponent. Unknown values give null.
        /// needsByRef is forced true for Get and NewInstance, follows NeedsByRefScript for Set and
        /// Invoke, and stays false otherwise. Invoking a static bool method gives EvaluateComponent
        /// with needsByRef true, because any non-void return makes NeedsByRefScript true.
        /// </summary>
        public static Type GetComponentType(MemberInfoBase bridgedMember, ScriptType scriptType, out bool needsByRef)
        {
            needsByRef = false;
            switch (scriptType)
            {
                case ScriptType.Set:
                    needsByRef = NeedsByRefScript(bridgedMember);
                    return typeof(ActionComponent);
                case ScriptType.Get:
                    needsByRef = true;
                    if (ReturnsBoolean(bridgedMember))
                    {
                        return typeof(EvaluateComponent);
                    }
                    return typeof(ActionComponent);
                case ScriptType.Event:
                    return typeof(EventComponent);
                case ScriptType.NewInstance:
                    needsByRef = true;
                    return typeof(ActionComponent);
                case ScriptType.Invoke:
                    needsByRef = NeedsByRefScript(bridgedMember);
                    if (ReturnsBoolean(bridgedMember))
                    {
                        return typeof(EvaluateComponent);
                    }
                    return typeof(ActionComponent);
                case ScriptType.Await:
                    return typeof(TaskComponent);
                case ScriptType.Tween:
                    return typeof(TaskComponent);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Checks whether a value of targetType can feed the member: as the assigned value for Set
        /// and Tween, or as a non-out parameter for method-like members. When the member is not
        /// static per IsStatic(), the value may instead be the instance itself. When
        /// constraintType is given, the receiving type must also be assignable to it.
        /// </summary>
        public static bool IsCompatibleWithType(MemberInfoBase bridgedMember, ScriptType scriptType, Type targetType, Type constraintType = null)
        {
            bool isStatic = false;
            switch (scriptType)
            {
                // Get never checks a value type. Only the instance check after the switch can
                // accept it.
                case ScriptType.Get:
                    {
                        if (bridgedMember is FieldRecord bridgedField)
                        {
                            isStatic = bridgedField.IsStatic();
                        }
                        else if (bridgedMember is PropertyDescriptor bridgedProperty)
                        {
                            isStatic = bridgedProperty.IsStatic();
                        }
                        break;
                    }
                case ScriptType.Set:
                case ScriptType.Tween:
                    {
                        ReflectedType valueType = null;
                        if (bridgedMember is FieldRecord bridgedField)
                        {
                            isStatic = bridgedField.IsStatic();
                            valueType = bridgedField.FieldType;
                        }
                        else if (bridgedMember is PropertyDescriptor bridgedProperty)
                        {
                            isStatic = bridgedProperty.IsStatic();
                            valueType = bridgedProperty.GetPropertyType();
                        }
                        if (valueType != null)
                        {
                            Type valueSystemType = valueType.SystemType();
                            // Both checks must hold: the member's value type must fit
                            // constraintType when one is given, and targetType must be assignable
                            // to the value type. A float target therefore matches a float field.
                            if ((constraintType == null || constraintType.IsAssignableFrom(valueSystemType)) && valueSystemType.IsAssignableFrom(targetType))
                            {
                                return true;
                            }
                        }
                        break;
                    }
                case ScriptType.NewInstance:
                case ScriptType.Invoke:
                case ScriptType.Await:
                    {
                        if (bridgedMember is MethodModelBase bridgedMethod)
                        {
                            isStatic = bridgedMethod.IsStatic();
                            foreach (ParameterModel parameter in bridgedMethod.GetParameters())
                            {
                                // Out parameters cannot receive an input value, so they are
                                // skipped. Ref and in parameters still count.
                                if (parameter.IsOut && parameter.ParameterType.IsByReference())
                                {
                                    continue;
                                }
                                Type parameterType = parameter.ParameterType.SystemType();
                                if ((constraintType == null || constraintType.IsAssignableFrom(parameterType)) && parameterType.IsAssignableFrom(targetType))
                                {
                                    return true;
                                }
                            }
                        }
                        break;
                    }
                case ScriptType.Event:
                    {
                        if (bridgedMember is FieldRecord bridgedField)
                        {
                            isStatic = bridgedField.IsStatic();
                        }
                        else if (bridgedMember is PropertyDescriptor bridgedProperty)
                        {
                            isStatic = bridgedProperty.IsStatic();
                        }
                        else if (bridgedMember is EventRecord bridgedEvent)
                        {
                            isStatic = bridgedEvent.IsStatic();
                        }
                        break;
                    }
            }
            // Members that are not static, and members matching no branch of the switch, can also
            // accept targetType as the instance. With constraintType given, the declaring type
            // must satisfy it too.
            if (!isStatic)
            {
                Type declaringType = bridgedMember.GetDeclaringType().SystemType();
                if ((constraintType == null || constraintType.IsAssignableFrom(declaringType)) && declaringType.IsAssignableFrom(targetType))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Output counterpart of IsCompatibleWithType: checks whether the member can produce a
        /// value assignable to type. Get yields the field or property type. Set yields the instance
        /// only for non-static members of value types. NewInstance yields the created type or its
        /// out parameters. Invoke and Await yield a value-type instance, the return or awaited
        /// result, or out parameters. Event yields the delegate's parameters that are not out.
        /// Tween yields nothing.
        /// </summary>
        public static bool HasTypeCompatibleAccessor(MemberInfoBase bridgedMember, ScriptType scriptType, Type type)
        {
            switch (scriptType)
            {
                case ScriptType.Get:
                    {
                        if (bridgedMember is FieldRecord bridgedField)
                        {
                            Type fieldType = bridgedField.FieldType.SystemType();
                            if (type.IsAssignableFrom(fieldType))
                            {
                                return true;
                            }
                        }
                        else if (bridgedMember is PropertyDescriptor bridgedProperty)
                        {
                            Type propertyType = bridgedProperty.GetPropertyType().SystemType();
                            if (type.IsAssignableFrom(propertyType))
                            {
                                return true;
                            }
                        }
                        break;
                    }
                case ScriptType.Set:
                    {
                        if (bridgedMember is FieldRecord bridgedField)
                        {
                            if (!bridgedField.IsStatic() && bridgedField.GetDeclaringType().IsValueType() && type.IsAssignableFrom(bridgedField.GetDeclaringType().SystemType()))
                            {
                                return true;
                            }
                        }
                        else if (bridgedMember is PropertyDescriptor bridgedProperty)
                        {
                            if (!bridgedProperty.IsStatic() && bridgedProperty.GetDeclaringType().IsValueType() && type.IsAssignableFrom(bridgedProperty.GetDeclaringType().SystemType()))
                            {
                                return true;
                            }
                        }
                        break;
                    }
                case ScriptType.NewInstance:
                    {
                        if (bridgedMember is MemberRecord bridgedConstructor)
                        {
                            if (!bridgedConstructor.IsStatic() && type.IsAssignableFrom(bridgedConstructor.GetDeclaringType().SystemType()))
                            {
                                return true;
                            }
                            foreach (ParameterModel parameter in bridgedConstructor.GetParameters())
                            {
                                // This time only out parameters are considered, the reverse of the
                                // filter in IsCompatibleWithType.
                                if (!parameter.IsOut || !parameter.ParameterType.IsByReference())
                                {
                                    continue;
                                }
                                Type parameterType = parameter.ParameterType.SystemType();
                                if (type.IsAssignableFrom(parameterType))
                                {
                                    return true;
                                }
                            }
                        }
                        break;
                    }
                case ScriptType.Invoke:
                case ScriptType.Await:
                    {
                        if (bridgedMember is PropertyAccessor bridgedMethod)
                        {
                            if (!bridgedMethod.IsStatic() && bridgedMethod.GetDeclaringType().IsValueType() && type.IsAssignableFrom(bridgedMethod.GetDeclaringType().SystemType()))
                            {
                                return true;
                            }
                            // For awaitable returns, the awaited result is tested instead of the
                            // return type. A method returning an awaitable of int matches int, not
                            // the awaitable. Other returns, including void, are tested as
                            // declared.
                            ReflectedType returnType = bridgedMethod.GetReturnParameter()?.ParameterType;
                            if (returnType != null)
                            {
                                Type resultType = null;
                                if (TryGetAwaitResultType(returnType, out ReflectedType awaitedType))
                                {
                                    resultType = awaitedType is not null ? awaitedType.SystemType() : null;
                                }
                                else
                                {
                                    resultType = returnType.SystemType();
                                }
                                if (resultType != null && type.IsAssignableFrom(resultType))
                                {
                                    return true;
                                }
                            }
                            foreach (ParameterModel parameter in bridgedMethod.GetParameters())
                            {
                                if (!parameter.IsOut || !parameter.ParameterType.IsByReference())
                                {
                                    continue;
                                }
                                Type parameterType = parameter.ParameterType.SystemType();
                                if (type.IsAssignableFrom(parameterType))
                                {
                                    return true;
                                }
                            }
                        }
                        break;
                    }
                case ScriptType.Tween:
                    break;
                case ScriptType.Event:
                    {
                        ReflectedType delegateType = null;
                        if (bridgedMember is FieldRecord bridgedField)
                        {
                            delegateType = GetEventDelegateType(bridgedField.FieldType);
                        }
                        else if (bridgedMember is PropertyDescriptor bridgedProperty)
                        {
                            delegateType = GetEventDelegateType(bridgedProperty.GetPropertyType());
                        }
                        else if (bridgedMember is EventRecord bridgedEvent)
                        {
                            delegateType = bridgedEvent.EventHandlerType;
                        }
                        // A member of none of the three kinds leaves delegateType null before this
                        // lookup.
                        PropertyAccessor invokeMethod = GetDelegateInvokeMethod(delegateType);
                        if (invokeMethod != null)
                        {
                            foreach (ParameterModel parameter in invokeMethod.GetParameters())
                            {
                                if (parameter.IsOut && parameter.ParameterType.IsByReference())
                                {
                                    continue;
                                }
                                Type parameterType = parameter.ParameterType.SystemType();
                                if (type.IsAssignableFrom(parameterType))
                                {
                                    return true;
                                }
                            }
                        }
                        break;
                    }
            }
            return false;
        }

        /// <summary>
        /// Builds a repeatable script name. It starts from the declaring type's full name plus
        /// either a StringTable marker for a MemberRecord or the member name, and every '+' and '.'
        /// becomes 'ː'. For example, "A.Outer+Inner" becomes "AːOuterːInner". Methods append a
        /// SHA-256 checksum of their modifiers and full parameter type names. Overloads therefore
        /// get distinct names, while renaming a parameter keeps the same name. The result is
        /// formatted together with scriptType.
        /// </summary>
        public static string GetScriptCacheKey(MemberInfoBase memberIdentifier, ScriptType scriptType)
        {
            string suggestName;
            if (memberIdentifier is MemberRecord)
            {
                suggestName = memberIdentifier.GetDeclaringType().FullName() + StringTable.GetString309();
            }
            else
            {
                suggestName = memberIdentifier.GetDeclaringType().FullName() + StringTable.GetString298() + memberIdentifier.GetName();
            }
            // Replacing both separators leaves no dots in the name, and nested and namespaced
            // parts use the same character.
            suggestName = suggestName.Replace('+', 'ː');
            suggestName = suggestName.Replace('.', 'ː');

            if (memberIdentifier is MethodModelBase bridgedMethod)
            {
                using (StringBuilderPool.Get(out StringBuilder stringBuilder))
                {
                    stringBuilder.Append('(');
                    for (int i = 0; i < bridgedMethod.GetParameters().Count; i++)
                    {
                        if (i != 0)
                        {
                            stringBuilder.Append(StringTable.GetString11());
                        }
                        ParameterModel bridgedParameter = bridgedMethod.GetParameters()[i];
                        ParameterModifier parameterModifier = GetParameterModifier(bridgedParameter);
                        AppendParameterModifier(stringBuilder, parameterModifier);
                        stringBuilder.Append(bridgedParameter.ParameterType.FullName());
                    }
                    stringBuilder.Append(')');
                    string arguments = stringBuilder.ToString();
                    string argumentsChecksum = ChecksumArguments(arguments);
                    suggestName = suggestName + StringTable.GetString494() + argumentsChecksum;
                }
            }

            string scriptName = string.Format(StringTable.GetString495(), scriptType, suggestName);
            // Only suggestName is hashed in this case, and the scriptType part is kept. The
            // 43-character checksum keeps the result well under MaxScriptNameLength.
            if (scriptName.Length > MaxScriptNameLength)
            {
                string hashedName = ChecksumArguments(suggestName);
                scriptName = string.Format(StringTable.GetString495(), scriptType, hashedName);
            }
            return scriptName;
        }

        /// <summary>
        /// SHA-256 of the UTF-8 text, Base64-encoded. Trailing '=' is removed, '+' becomes '_' and
        /// '/' becomes 'ː'. The 32 hash bytes give 44 Base64 characters, one of them padding, so
        /// the result is always 43 characters.
        /// </summary>
        private static string ChecksumArguments(string suggestName)
        {
            using (SHA256 sha256 = SHA256.Create())
            {
                byte[] sourceData = Encoding.UTF8.GetBytes(suggestName);
                byte[] hashBytes = sha256.ComputeHash(sourceData);
                return Convert.ToBase64String(hashBytes).TrimEnd('=').Replace('+', '_').Replace('/', 'ː');
            }
        }

        /// <summary>
        /// Prefers an asmdef GUID reference. An assembly without one, but known to
        /// CompilationPipeline as precompiled, is added as its name plus a StringTable suffix. A
        /// name found by neither route is dropped without notice.
        /// </summary>
        private static void PatchAssemblyReferenceList(string assemblyName, ref AssemblyReferenceSet referencesCache)
        {
            string assemblyReference = GetAssemblyGuid(assemblyName);
            if (!string.IsNullOrEmpty(assemblyReference))
            {
                referencesCache.assemblyReferences.Add(assemblyReference);
            }
            else
            {
                string precompiledAssemblyPath = CompilationPipeline.GetPrecompiledAssemblyPathFromAssemblyName(assemblyName);
                if (!string.IsNullOrEmpty(precompiledAssemblyPath))
                {
                    referencesCache.precompiledReferences.Add(assemblyName + StringTable.GetString493());
                }
            }
        }

        /// <summary>
        /// Holds the two reference sets built by WriteScriptAssembly. That method assigns both
        /// fields before use, as C# requires for a struct local declared without new. Passing it by
        /// ref shares the same pair of sets with PatchAssemblyReferenceList.
        /// </summary>
        private struct AssemblyReferenceSet
        {
            public HashSet<string> assemblyReferences;
            public HashSet<string> precompiledReferences;
        }
    }
}
