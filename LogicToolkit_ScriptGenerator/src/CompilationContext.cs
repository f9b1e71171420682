/*
 * Resolves type and member identifiers against one Roslyn Compilation and classifies the resulting
 * symbols. String metadata names are resolved to type symbols, including generic, array and
 * pointer forms built by parsing the name. Type identifiers that carry an earlier identity are
 * mapped to their current symbols. Member identifiers are matched to public fields, properties,
 * events, methods and constructors. Types are also classified by kind, awaitability, immutability,
 * obsolescence and cancellation-token use. The constructor first resolves the well-known symbols
 * and then scans every namespace to index MovedFrom attributes. Later queries read and lazily fill
 * dictionary caches that last as long as the instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.CodeAnalysis;
using ParameterIdentifier = LogicToolkit.ScriptGenerator.Core.ParameterIdentifier;
using ITypeSymbol = Microsoft.CodeAnalysis.ITypeSymbol;
using IdentifierTypeKind = LogicToolkit.ScriptGenerator.TypeKind;
using MethodIdentifier = LogicToolkit.ScriptGenerator.Core.MethodIdentifier;
using MethodIdentifierBase = LogicToolkit.ScriptGenerator.Core.MethodIdentifierBase;
using ConstructorIdentifier = LogicToolkit.ScriptGenerator.Core.ConstructorIdentifier;
using TypeIdentifier = LogicToolkit.ScriptGenerator.Core.TypeIdentifier;
using MemberIdentifier = LogicToolkit.ScriptGenerator.Core.MemberIdentifier;
using FieldIdentifier = LogicToolkit.ScriptGenerator.Core.FieldIdentifier;
using PropertyIdentifier = LogicToolkit.ScriptGenerator.Core.PropertyIdentifier;
using EventIdentifier = LogicToolkit.ScriptGenerator.Core.EventIdentifier;
using ParameterModifier = LogicToolkit.ScriptGenerator.Core.ParameterModifier;
using IParameterSymbol = Microsoft.CodeAnalysis.IParameterSymbol;
using ReadOnlyIParameterSymbols = System.Collections.Immutable.ImmutableArray<Microsoft.CodeAnalysis.IParameterSymbol>;

namespace LogicToolkit.ScriptGenerator
{
    /// <summary>
    /// Answers only make sense for symbols from the same Compilation, because every check compares
    /// against symbols resolved from it using SymbolEqualityComparer or assignability.
    /// </summary>
    class CompilationContext
    {
        /// <summary>
        /// Special types that IsImmutableType accepts without a cache lookup. System_Enum here is
        /// the System.Enum base type itself; concrete enum types are caught by the TypeKind check
        /// in IsImmutableType.
        /// </summary>
        private static readonly HashSet<SpecialType> s_ImmutableSpecialTypes = new HashSet<SpecialType>
        {
            SpecialType.System_Boolean,
            SpecialType.System_Char,
            SpecialType.System_SByte,
            SpecialType.System_Byte,
            SpecialType.System_Int16,
            SpecialType.System_UInt16,
            SpecialType.System_Int32,
            SpecialType.System_UInt32,
            SpecialType.System_Int64,
            SpecialType.System_UInt64,
            SpecialType.System_Decimal,
            SpecialType.System_Single,
            SpecialType.System_Double,
            SpecialType.System_String,
            SpecialType.System_DateTime,
            SpecialType.System_IntPtr,
            SpecialType.System_UIntPtr,
            SpecialType.System_Enum,
        };

        /// <summary>
        /// Full names of non-special types that IsImmutableType also accepts. They are compared as
        /// exact strings against the result of GetFullName.
        /// </summary>
        private static readonly HashSet<string> s_ImmutableTypeNames = new HashSet<string>
        {
            typeof(Guid).FullName,
            typeof(DateTimeOffset).FullName,
            typeof(TimeSpan).FullName,
            typeof(Uri).FullName,
            typeof(Version).FullName,

            "UnityEngine.Vector2",
            "UnityEngine.Vector3",
            "UnityEngine.Vector4",
            "UnityEngine.Vector2Int",
            "UnityEngine.Vector3Int",
            "UnityEngine.Quaternion",
            "UnityEngine.Matrix4x4",
            "UnityEngine.Color",
            "UnityEngine.Color32",
            "UnityEngine.LayerMask",
            "UnityEngine.Rect",
            "UnityEngine.RectInt",
            "UnityEngine.Bounds",
            "UnityEngine.BoundsInt"
        };

        /// <summary>
        /// Metadata name of the attribute whose constructor arguments record a type's earlier
        /// namespace, assembly or class name; AddType indexes every type that carries it.
        /// </summary>
        public const string kMovedFromAttributeMetadataName = "UnityEngine.Scripting.APIUpdating.MovedFromAttribute";

        public readonly Compilation     Compilation;
        public readonly string          AssemblyName;

        /// <summary>
        /// Each of these is resolved once in the constructor and is null when the compilation has
        /// no such type, which is why most checks below test for null first.
        /// </summary>
        private readonly ITypeSymbol    _ComponentSymbol;
        private readonly ITypeSymbol    _GameObjectSymbol;
        private readonly ITypeSymbol    _SystemTypeSymbol;
        private readonly ITypeSymbol    _QuaternionSymbol;
        private readonly ITypeSymbol    _ObsoleteAttributeSymbol;
        private readonly ITypeSymbol    _MovedFromAttributeSymbol;
        private readonly ITypeSymbol    _UnityEventBaseSymbol;
        private readonly ITypeSymbol    _AsyncOperationSymbol;
        private readonly ITypeSymbol    _ActionSymbol;
        private readonly ITypeSymbol    _CancellationTokenSymbol;

        /// <summary>
        /// Maps a type's earlier identity, rebuilt from its MovedFrom attribute, to the symbol that
        /// declares the type now; it is filled by the constructor's namespace walk and only read
        /// afterwards.
        /// </summary>
        private readonly Dictionary<TypeData, ITypeSymbol> _MovedFromCache = new Dictionary<TypeData, ITypeSymbol>();
        /// <summary>
        /// Keyed by the exact input string and holding only successful results, so a name that
        /// fails to resolve is parsed again on every call.
        /// </summary>
        private Dictionary<string, ITypeSymbol> _MetadataNameToTypes = new Dictionary<string, ITypeSymbol>();

        /// <summary>
        /// Outcome of finding the await pattern for a type: the GetAwaiter method to call (a
        /// reduced extension method when found that way) and the GetResult return type.
        /// </summary>
        private class AwaiterInfo
        {
            public readonly IMethodSymbol   method;
            public readonly ITypeSymbol     resultType;
            public AwaiterInfo(IMethodSymbol method, ITypeSymbol resultType) { this.method = method; this.resultType = resultType; }
        }

        /// <summary>
        /// A null value records that no usable GetAwaiter exists on that exact type, so both
        /// searches in GetAwaiterInfo run at most once per type.
        /// </summary>
        private Dictionary<ITypeSymbol, AwaiterInfo> _AwaiterInfo = new Dictionary<ITypeSymbol, AwaiterInfo>(SymbolEqualityComparer.Default);

        /// <summary>
        /// Stays null until some type lacks an instance GetAwaiter; then one full namespace walk
        /// fills it with every candidate extension method.
        /// </summary>
        private List<IMethodSymbol> _ExtensionAwaiterMethods = null;

        /// <summary>
        /// Holds the answers for types that the enum and special-type checks in IsImmutableType
        /// don't settle.
        /// </summary>
        private Dictionary<ITypeSymbol, bool> _ImmutableTypeCache = new Dictionary<ITypeSymbol, bool>(SymbolEqualityComparer.Default);

        public CompilationContext(Compilation compilation)
        {
            Compilation = compilation;
            AssemblyName = compilation.AssemblyName;

            // These must be resolved before AddNamespace runs, because AddType compares each
            // attribute with _MovedFromAttributeSymbol; if that field were still null, no type
            // would be indexed.
            _ComponentSymbol = GetTypeByMetadataName("UnityEngine.Component");
            _GameObjectSymbol = GetTypeByMetadataName("UnityEngine.GameObject");
            _SystemTypeSymbol = GetTypeByMetadataName("System.Type");
            _QuaternionSymbol = GetTypeByMetadataName("UnityEngine.Quaternion");
            _ObsoleteAttributeSymbol = GetTypeByMetadataName("System.ObsoleteAttribute");
            _MovedFromAttributeSymbol = GetTypeByMetadataName(kMovedFromAttributeMetadataName);
            _UnityEventBaseSymbol = GetTypeByMetadataName("UnityEngine.Events.UnityEventBase");
            _AsyncOperationSymbol = GetTypeByMetadataName("UnityEngine.AsyncOperation");
            _ActionSymbol = GetTypeByMetadataName("System.Action");
            _CancellationTokenSymbol = GetTypeByMetadataName("System.Threading.CancellationToken");

            // The global namespace includes referenced assemblies as well as source, so moved
            // types in libraries are indexed too.
            AddNamespace(compilation.GlobalNamespace);
        }

        /// <summary>
        /// Tries Roslyn's own lookup first and then parses the name. A name ending in "]]" is taken
        /// as a generic type with bracketed arguments, then "]" as an array and "*" as a pointer.
        /// Each form is built from recursively resolved inner names, and anything else that is
        /// unresolved returns null.
        /// </summary>
        ITypeSymbol GetTypeByMetadataName(string fullyQualifiedMetadataName)
        {
            ITypeSymbol type;
            if (_MetadataNameToTypes.TryGetValue(fullyQualifiedMetadataName, out type))
            {
                return type;
            }
            type = Compilation.GetTypeByMetadataName(fullyQualifiedMetadataName);
            if (type != null)
            {
                _MetadataNameToTypes.Add(fullyQualifiedMetadataName, type);
                return type;
            }

            // For "System.Collections.Generic.Dictionary`2[[System.String,
            // mscorlib],[System.Int32, mscorlib]]", the definition is the text before "[[" and the
            // loop below extracts "System.String" and "System.Int32", dropping the assembly
            // qualifiers.
            if (fullyQualifiedMetadataName.EndsWith("]]"))
            {
                var indexOfGenericStart = fullyQualifiedMetadataName.IndexOf("[[");
                var namedTypeMetadata = fullyQualifiedMetadataName.Substring(0, indexOfGenericStart);
                // Stepping one character past the first '[' keeps the opening bracket of the first
                // argument, and the length leaves off the final ']', so typeArgs holds each
                // argument inside its own brackets.
                indexOfGenericStart += 1;
                var typeArgs = fullyQualifiedMetadataName.Substring(indexOfGenericStart, fullyQualifiedMetadataName.Length - indexOfGenericStart - 1);
                var types = new List<ITypeSymbol>();

                // nestedLevel counts open brackets. At level 1, start marks where an argument
                // begins, and end stays equal to start until the first top-level comma cuts off an
                // assembly qualifier.
                int nestedLevel = 0, start = 0, end = 0;
                for (int i = 0; i < typeArgs.Length; i++)
                {
                    if (typeArgs[i] == '[')
                    {
                        nestedLevel += 1;
                        if (nestedLevel == 1)
                        {
                            start = end = i + 1;
                        }
                        continue;
                    }
                    if (typeArgs[i] == ']')
                    {
                        if (nestedLevel == 1)
                        {
                            // With no comma seen, the argument runs up to this closing bracket,
                            // e.g. "[System.Int32]" gives "System.Int32".
                            if (start == end) end = i;
                            var typeArg = typeArgs.Substring(start, end - start);
                            types.Add(GetTypeByMetadataName(typeArg));
                        }
                        nestedLevel -= 1;
                        continue;
                    }
                    if (typeArgs[i] == ',')
                    {
                        // Commas deeper than level 1 belong to nested arguments, so
                        // "[List`1[[System.Int32, mscorlib]], mscorlib]" yields
                        // "List`1[[System.Int32, mscorlib]]", which then resolves recursively.
                        if (nestedLevel == 1 && start == end)
                        {
                            end = i;
                        }
                        continue;
                    }
                }

                var constructFrom = GetTypeByMetadataName(namedTypeMetadata) as INamedTypeSymbol;
                // An unresolved generic definition or any unresolved argument makes the whole name
                // fail, and the failure is not cached.
                if (constructFrom == null || types.Contains(null)) return null;
                type = constructFrom.Construct(types.ToArray());
                _MetadataNameToTypes.Add(fullyQualifiedMetadataName, type);
                return type;
            }
            // The rank is the count of characters after the last '[', i.e. the commas plus the
            // closing bracket: "System.Int32[]" gives rank 1 and "System.Int32[,]" gives rank 2.
            if (fullyQualifiedMetadataName.EndsWith("]"))
            {
                // Array
                var lastIndex = fullyQualifiedMetadataName.LastIndexOf('[');
                var elementsTypeMetadata = fullyQualifiedMetadataName.Substring(0, lastIndex);
                var elementsType = GetTypeByMetadataName(elementsTypeMetadata);
                if (elementsType == null) return null;
                var rank = fullyQualifiedMetadataName.Length - (lastIndex + 1);
                type = Compilation.CreateArrayTypeSymbol(elementsType, rank);
                _MetadataNameToTypes.Add(fullyQualifiedMetadataName, type);
                return type;
            }
            // Strips one trailing '*', so "System.Int32**" resolves as a pointer to the
            // recursively resolved "System.Int32*".
            if (fullyQualifiedMetadataName.EndsWith("*"))
            {
                // Pointer
                var pointedAtTypeMetadata = fullyQualifiedMetadataName.Substring(0, fullyQualifiedMetadataName.Length - 1);
                var pointedAtType = GetTypeByMetadataName(pointedAtTypeMetadata);
                if (pointedAtType == null) return null;
                type = Compilation.CreatePointerTypeSymbol(pointedAtType);
                _MetadataNameToTypes.Add(fullyQualifiedMetadataName, type);
                return type;
            }

            return null;
        }

        /// <summary>
        /// Hands each top-level type to AddType, which walks nested types itself, and recurses into
        /// child namespaces.
        /// </summary>
        void AddNamespace(INamespaceSymbol symbol)
        {
            foreach (var typeSymbol in symbol.GetTypeMembers())
            {
                AddType(typeSymbol);
            }
            foreach (var namespaceSymbol in symbol.GetNamespaceMembers())
            {
                AddNamespace(namespaceSymbol);
            }
        }

        /// <summary>
        /// Rebuilds the identity a type had before it moved, as an assembly, namespace and type
        /// name triple.
        /// </summary>
        static TypeData MovedFromToTypeData(AttributeData attribute, ITypeSymbol typeSymbol)
        {
            string assemblyName;
            string namespaceName;
            string typeName;
            // With a single argument, only the namespace changed, so the assembly and name come
            // from the current symbol. Otherwise arguments 1 to 3 give the namespace, assembly and
            // class name, and each null falls back to the current value; argument 0 is not read in
            // that form.
            if (attribute.ConstructorArguments.Length == 1)
            {
                namespaceName = (string)attribute.ConstructorArguments[0].Value;
                assemblyName = typeSymbol.ContainingAssembly.Name;
                typeName = typeSymbol.GetTypeName();
            }
            else
            {
                namespaceName = (string)attribute.ConstructorArguments[1].Value ?? typeSymbol.GetNamespace();
                assemblyName = (string)attribute.ConstructorArguments[2].Value ?? typeSymbol.ContainingAssembly.Name;
                typeName = (string)attribute.ConstructorArguments[3].Value ?? typeSymbol.GetTypeName();
            }
            return new TypeData(assemblyName, namespaceName, typeName);
        }

        /// <summary>
        /// Indexes the type under its earlier identity at the first MovedFrom attribute found, then
        /// recurses into nested types. Dictionary.Add throws if two types produce the same earlier
        /// identity.
        /// </summary>
        void AddType(ITypeSymbol typeSymbol)
        {
            foreach (var attribute in typeSymbol.GetAttributes())
            {
                if (SymbolEqualityComparer.Default.Equals(_MovedFromAttributeSymbol, attribute.AttributeClass))
                {
                    _MovedFromCache.Add(MovedFromToTypeData(attribute, typeSymbol), typeSymbol);
                    break;
                }
            }

            foreach (var typeMemberSymbol in typeSymbol.GetTypeMembers())
            {
                AddType(typeMemberSymbol);
            }
        }

        /// <summary>
        /// A null identifier yields null; otherwise the identifier's FullName goes through the
        /// parsing lookup above.
        /// </summary>
        public ITypeSymbol GetType(TypeIdentifier typeIdentifier)
        {
            if (typeIdentifier == null)
                return null;
            return GetTypeByMetadataName(typeIdentifier.FullName);
        }

        /// <summary>
        /// Takes an identifier that names a type by its earlier assembly, namespace and type name,
        /// and returns the current symbol, or null when no indexed MovedFrom attribute matches.
        /// </summary>
        public ITypeSymbol GetTypeMovedFrom(TypeIdentifier typeIdentifier)
        {
            ITypeSymbol typeSymbol;
            if (_MovedFromCache.TryGetValue(new TypeData(typeIdentifier.AssemblyName, typeIdentifier.Namespace, typeIdentifier.TypeName), out typeSymbol))
            {
                return typeSymbol;
            }

            return null;
        }

        /// <summary>
        /// True for AsyncOperation and the types derived from it; false for every type when the
        /// compilation has no such type.
        /// </summary>
        public bool IsAsyncOperation(ITypeSymbol typeSymbol)
        {
            return _AsyncOperationSymbol != null && _AsyncOperationSymbol.IsAssignableFrom(typeSymbol);
        }

        /// <summary>
        /// Walks the type and then its base types, because GetAwaiterInfo only inspects members
        /// declared on the exact type. For example, a class derived from Task&lt;int&gt; is matched
        /// at Task&lt;int&gt;, whose awaiter's GetResult gives int.
        /// </summary>
        public bool IsAwaitableType(ITypeSymbol typeSymbol, out ITypeSymbol resultType)
        {
            resultType = null;

            if (typeSymbol == null)
            {
                return false;
            }

            var iterator = typeSymbol;
            while (iterator != null)
            {
                var awaiterInfo = GetAwaiterInfo(iterator);
                if (awaiterInfo != null)
                {
                    resultType = awaiterInfo.resultType;
                    return true;
                }

                // Test base types to see if they are awaitable e.g. The base type Task is awaiter but a types derived from Task are also awaitable.
                iterator = iterator.BaseType;
            }

            return false;
        }

        /// <summary>
        /// First looks for a parameterless instance GetAwaiter whose return type, or one of its
        /// base types, fits the awaiter pattern. Failing that, it tries each collected extension
        /// GetAwaiter reduced to this type. The outcome is cached, including null.
        /// </summary>
        AwaiterInfo GetAwaiterInfo(ITypeSymbol type)
        {
            AwaiterInfo awaiterInfo;
            if (_AwaiterInfo.TryGetValue(type, out awaiterInfo))
            {
                return awaiterInfo;
            }

            var awaiterMethods = type.GetMembers("GetAwaiter").OfType<IMethodSymbol>();
            foreach (var awaiterMethod in awaiterMethods)
            {
                // An overload that takes parameters can't be used by await, so it is skipped.
                if (awaiterMethod.Parameters.Length != 0) continue;
                var returnType = awaiterMethod.ReturnType;
                while (returnType != null)
                {
                    ITypeSymbol resultType;
                    if (IsAwaiterType(returnType, out resultType))
                    {
                        awaiterInfo = new AwaiterInfo(awaiterMethod, resultType);
                        _AwaiterInfo.Add(type, awaiterInfo);
                        return awaiterInfo;
                    }
                    returnType = returnType.BaseType;
                }
            }

            // Extension methods can also be awaited e.g. Awaiter GetAwaiter(this Enumerator enumerator)
            if (_ExtensionAwaiterMethods == null)
            {
                // Only the first miss pays for scanning the whole compilation; later misses reuse
                // the list.
                _ExtensionAwaiterMethods = new List<IMethodSymbol>();
                BuildAwaiterMethods(Compilation.GlobalNamespace);
            }

            foreach (var extensionMethod in _ExtensionAwaiterMethods)
            {
                // ReduceExtensionMethod returns null when the method can't be applied to this
                // receiver type, and such methods are skipped.
                var reduced = extensionMethod.ReduceExtensionMethod(type);
                if (reduced == null) continue;
                for (var returnType = reduced.ReturnType; returnType != null; returnType = returnType.BaseType)
                {
                    ITypeSymbol resultType;
                    if (IsAwaiterType(returnType, out resultType))
                    {
                        awaiterInfo = new AwaiterInfo(reduced, resultType);
                        _AwaiterInfo.Add(type, awaiterInfo);
                        return awaiterInfo;
                    }
                }
            }

            // Caching the miss lets later calls for this type skip both searches.
            _AwaiterInfo.Add(type, null);
            return null;
        }

        /// <summary>
        /// Collects GetAwaiter extension methods whose single parameter is the receiver, taken from
        /// the top-level types of every namespace.
        /// </summary>
        void BuildAwaiterMethods(INamespaceSymbol namespaceSymbol)
        {
            foreach (var type in namespaceSymbol.GetTypeMembers())
            {
                var methods = type.GetMembers("GetAwaiter").OfType<IMethodSymbol>()
                    .Where(method => method.IsExtensionMethod && method.Parameters.Length == 1);
                _ExtensionAwaiterMethods.AddRange(methods);
            }
            foreach (var namespaceMember in namespaceSymbol.GetNamespaceMembers())
            {
                BuildAwaiterMethods(namespaceMember);
            }
        }

        /// <summary>
        /// Checks the awaiter shape using members declared on this type: a bool IsCompleted
        /// property, an OnCompleted taking exactly one System.Action, and a parameterless
        /// GetResult. The return type of GetResult becomes resultType, e.g. void for a non-generic
        /// task awaiter.
        /// </summary>
        bool IsAwaiterType(ITypeSymbol typeSymbol, out ITypeSymbol resultType)
        {
            resultType = null;

            // Test IsCompleted property
            var isCompletedProperty = typeSymbol.GetMembers("IsCompleted").OfType<IPropertySymbol>().FirstOrDefault();
            // Only the first IsCompleted property found is examined.
            if (isCompletedProperty == null || !isCompletedProperty.Type.IsBoolean())
            {
                return false;
            }

            // Test OnCompleted method
            var onCompletedTest = false;
            var onCompletedMethods = typeSymbol.GetMembers("OnCompleted").OfType<IMethodSymbol>();
            foreach (var onCompletedMethod in onCompletedMethods)
            {
                if (onCompletedMethod.Parameters.Length != 1) continue;
                var parameterSymbol = onCompletedMethod.Parameters[0];
                // When the compilation has no System.Action, _ActionSymbol is null, nothing equals
                // it, and so no type passes this test.
                if (SymbolEqualityComparer.Default.Equals(parameterSymbol.Type, _ActionSymbol))
                {
                    onCompletedTest = true;
                    break;
                }
            }
            if (!onCompletedTest)
            {
                return false;
            }

            // Test GetResult
            var getResultTest = false;
            var getResultMethods = typeSymbol.GetMembers("GetResult").OfType<IMethodSymbol>();
            foreach (var getResultMethod in getResultMethods)
            {
                if (getResultMethod.Parameters.Length != 0) continue;
                getResultTest = true;
                // The first parameterless GetResult decides the result type.
                resultType = getResultMethod.ReturnType;
                break;
            }
            if (!getResultTest)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// An exact symbol match, so types that wrap or contain a token don't count.
        /// </summary>
        public bool IsCancellationToken(ITypeSymbol typeSymbol)
        {
            return SymbolEqualityComparer.Default.Equals(typeSymbol, _CancellationTokenSymbol);
        }

        /// <summary>
        /// Order matters: Component-derived types are classified before GameObject, both by
        /// assignability so subclasses count, while System.Type and Quaternion need an exact match.
        /// A null symbol or any other type gives Normal.
        /// </summary>
        public IdentifierTypeKind GetTypeKind(ITypeSymbol typeSymbol)
        {
            if (typeSymbol == null)
                return IdentifierTypeKind.Normal;
            if (_ComponentSymbol != null && _ComponentSymbol.IsAssignableFrom(typeSymbol))
                return IdentifierTypeKind.Component;
            if (_GameObjectSymbol != null && _GameObjectSymbol.IsAssignableFrom(typeSymbol))
                return IdentifierTypeKind.GameObject;
            if (_SystemTypeSymbol != null && SymbolEqualityComparer.Default.Equals(typeSymbol, _SystemTypeSymbol))
                return IdentifierTypeKind.SystemType;
            if (_QuaternionSymbol != null && SymbolEqualityComparer.Default.Equals(typeSymbol, _QuaternionSymbol))
                return IdentifierTypeKind.Quaternion;
            return IdentifierTypeKind.Normal;
        }

        /// <summary>
        /// Reads the first ObsoleteAttribute on the symbol; returns null for a null symbol or when
        /// none is present.
        /// </summary>
        public ObsoleteData GetObsolete(ISymbol symbol)
        {
            if (symbol == null) return null;
            foreach (var attribute in symbol.GetAttributes())
            {
                if (SymbolEqualityComparer.Default.Equals(_ObsoleteAttributeSymbol, attribute.AttributeClass))
                {
                    string message = null;
                    bool isError = false;
                    if (attribute.ConstructorArguments.Length > 0)
                    {
                        message = (string)attribute.ConstructorArguments[0].Value;
                    }
                    else
                    {
                        message = null;
                    }
                    // The error flag is read only when a message exists and a second argument is
                    // present: [Obsolete] gives (null, false) and [Obsolete("Use X", true)] gives
                    // ("Use X", true).
                    if (message != null && attribute.ConstructorArguments.Length > 1)
                    {
                        isError = (bool)attribute.ConstructorArguments[1].Value;
                    }
                    else
                    {
                        isError = false;
                    }
                    return new ObsoleteData(message, isError);
                }
            }
            return null;
        }

        /// <summary>
        /// True for UnityEventBase and every type derived from it.
        /// </summary>
        public bool IsUnityEventType(ITypeSymbol type)
        {
            return _UnityEventBaseSymbol.IsAssignableFrom(type);
        }

        /// <summary>
        /// Counts as event-like a declared event, or any field or property whose type is a delegate
        /// or a UnityEventBase type.
        /// </summary>
        private bool IsEventMember(ISymbol memberSymbol)
        {
            if (memberSymbol is IEventSymbol) return true;
            if (memberSymbol is IFieldSymbol fieldSymbol)
            {
                var type = fieldSymbol.Type;
                if (type.TypeKind == Microsoft.CodeAnalysis.TypeKind.Delegate || IsUnityEventType(type)) return true;
            }
            else if (memberSymbol is IPropertySymbol propertySymbol)
            {
                var type = propertySymbol.Type;
                if (type.TypeKind == Microsoft.CodeAnalysis.TypeKind.Delegate || IsUnityEventType(type)) return true;
            }

            return false;
        }

        /// <summary>
        /// Translates identifier modifiers into Roslyn ref kinds; any value not listed becomes
        /// RefKind.None.
        /// </summary>
        static RefKind GetRefKind(ParameterModifier modifier)
        {
            switch (modifier)
            {
                case ParameterModifier.Out: return RefKind.Out;
                case ParameterModifier.Ref: return RefKind.Ref;
                case ParameterModifier.In: return RefKind.In;
                case ParameterModifier.None: return RefKind.None;
                default: return RefKind.None;
            }
        }

        /// <summary>
        /// Matches parameters by position: the counts must agree, then each ref kind and each type
        /// resolved from the identifier's FullName must equal the symbol's. A parameter type that
        /// fails to resolve gives null and so never matches a real type.
        /// </summary>
        bool EqualsParameters(ParameterIdentifier[] parameters, ReadOnlyIParameterSymbols parameterSymbols, CancellationToken token)
        {
            if (parameters.Length != parameterSymbols.Length) return false;

            for (int i = 0; i < parameters.Length; ++i)
            {
                token.ThrowIfCancellationRequested();
                var parameter = parameters[i];
                var parameterSymbol = parameterSymbols[i];

                if (parameterSymbol.RefKind != GetRefKind(parameter.Modifier)) return false;

                var parameterType = parameterSymbol.Type;
                var type = GetType(parameter.ParameterType);
                if (!SymbolEqualityComparer.Default.Equals(parameterType, type)) return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the first public member declared on declaringType that matches the identifier's
        /// kind and name. Methods and constructors must also match by parameter list, and inherited
        /// members are not searched.
        /// </summary>
        public ISymbol GetMemberSymbol(ITypeSymbol declaringType, MemberIdentifier member, CancellationToken token)
        {
            if (declaringType == null)
                return null;

            var namedTypeSymbol = declaringType as INamedTypeSymbol;
            // Constructors are matched only among public instance constructors, so a static
            // constructor is never returned. If none matches, the name-based search below still
            // runs.
            if (namedTypeSymbol != null && member is ConstructorIdentifier constructorMethod)
            {
                foreach (var method in namedTypeSymbol.Constructors)
                {
                    token.ThrowIfCancellationRequested();
                    if (method.DeclaredAccessibility != Accessibility.Public || method.IsStatic) continue;
                    if (EqualsParameters(constructorMethod.Parameters, method.Parameters, token))
                    {
                        return method;
                    }
                }
            }

            foreach (var symbol in declaringType.GetMembers(member.Name))
            {
                token.ThrowIfCancellationRequested();
                if (symbol.DeclaredAccessibility != Accessibility.Public) continue;
                // Fields, properties and events match on name and kind alone, so the first public
                // symbol of the right kind is returned.
                if (member is FieldIdentifier)
                {
                    if (symbol is IFieldSymbol)
                    {
                        return symbol;
                    }
                }
                else if (member is PropertyIdentifier)
                {
                    if (symbol is IPropertySymbol)
                    {
                        return symbol;
                    }
                }
                else if (member is EventIdentifier)
                {
                    if (symbol is IEventSymbol)
                    {
                        return symbol;
                    }
                }
                else if (member is MethodIdentifier methodIdentifier)
                {
                    if (symbol is IMethodSymbol methodSymbol)
                    {
                        // This tells apart overloads that share the name; the first one whose
                        // parameters match is returned.
                        if (EqualsParameters(methodIdentifier.Parameters, methodSymbol.Parameters, token))
                        {
                            return symbol;
                        }
                    }
                    else
                    {
                        continue;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Enums and the listed special types return true directly without touching the cache. Any
        /// other type is decided by whether its full name is in s_ImmutableTypeNames, and that
        /// answer is cached per symbol.
        /// </summary>
        public bool IsImmutableType(ITypeSymbol type)
        {
            if (type.TypeKind == Microsoft.CodeAnalysis.TypeKind.Enum || s_ImmutableSpecialTypes.Contains(type.SpecialType)) return true;
            bool cachedResult;
            if (!_ImmutableTypeCache.TryGetValue(type, out cachedResult))
            {
                var fullName = type.GetFullName();
                cachedResult = s_ImmutableTypeNames.Contains(fullName);
                _ImmutableTypeCache.Add(type, cachedResult);
            }
            return cachedResult;
        }
    }
}
