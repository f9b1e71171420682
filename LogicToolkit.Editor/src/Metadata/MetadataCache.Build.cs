/*
 * Builds the editor's metadata cache by reading compiled assemblies with Mono.Cecil instead of
 * loading them. BuildCacheAsync gathers assembly paths from editor APIs on the main thread, then
 * moves to a background thread to read each module, reuse AssemblyInfo objects whose file and
 * dependencies are unchanged, and create type models for the rest. Models are created by GetSymbol
 * and CreateTypeModel, which queue them in pendingTypeModels; a drain loop then fills in base
 * types, interfaces, members and attributes, and this can queue more models until none are left.
 * BaseTypeFor rewrites member types against their declaring type and memoizes the Cecil references
 * it builds. The last steps add moved-from lookups, exported types, awaitable extension methods
 * and the sorted assembly list to the MetadataCache.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Mono.Cecil;
using Mono.Cecil.Rocks;
using UnityEditor;
using UnityEditor.Build;
using UnityEditor.Compilation;
using UnityEngine;
using UnityEngine.Pool;
using UnityEngine.Scripting.APIUpdating;
using LogicToolkit.Editors;
using Connectors;
using Controls;
using Localization;
using Reflection;
using AssemblyInfo = Reflection.AssemblyInfo;
using CustomAttribute = Mono.Cecil.CustomAttribute;
using GenericParameterType = Mono.Cecil.GenericParameterType;
using PointerType = Mono.Cecil.PointerType;

namespace Metadata
{
    internal partial class MetadataCacheBuilder
    {
        /// <summary>
        /// Pool of maps that serve as pendingTypeModels queues. Each map uses TypeReferenceComparer
        /// and is cleared on release. The collection check is on, so releasing the same map twice
        /// throws. The pool starts with capacity 10 and keeps at most 10000 maps.
        /// </summary>
        private ObjectPool<Dictionary<TypeReference, TypeModel>> typeModelMapPool = new ObjectPool<Dictionary<TypeReference, TypeModel>>(
            () => new Dictionary<TypeReference, TypeModel>(TypeReferenceComparer.Instance()),
            null,
            map => map.Clear(),
            null,
            true,
            10,
            10000);

        /// <summary>
        /// Pool of argument lists for BaseTypeFor(GenericInstanceType). Once a list becomes part of
        /// a GenericInstanceKey stored in m_GenericInstanceTypes, it stays out of the pool. A list
        /// is returned only when its key matched an existing entry.
        /// </summary>
        private ObjectPool<List<TypeReference>> typeListPool = new ObjectPool<List<TypeReference>>(
            () => new List<TypeReference>(),
            null,
            list => list.Clear(),
            null,
            true,
            10,
            10000);

        /// <summary>
        /// Every model CreateTypeModel has made, keyed by the reference it was made for. GetSymbol
        /// checks this map first, so each reference (under TypeReferenceComparer) maps to a single
        /// model.
        /// </summary>
        private Dictionary<TypeReference, ReflectedType> symbolCache = new Dictionary<TypeReference, ReflectedType>(TypeReferenceComparer.Instance());
        /// <summary>
        /// Models that have been created but not yet filled by InitializeTypeMetadata. Before
        /// draining, BuildCacheAsync replaces this map with a fresh pooled one, so models created
        /// during initialization wait for the next round.
        /// </summary>
        private Dictionary<TypeReference, TypeModel> pendingTypeModels = new Dictionary<TypeReference, TypeModel>(TypeReferenceComparer.Instance());
        /// <summary>
        /// AssemblyInfo objects keyed by file path. CreateTypeModel looks up a module's FileName
        /// here. Add throws on a repeated path.
        /// </summary>
        private Dictionary<string, AssemblyInfo> assembliesByLocation = new Dictionary<string, AssemblyInfo>();
        private MetadataCache metadataCache = null;
        /// <summary>
        /// Memo for IsOpenGenericParameter, keyed by the instance object with the dictionary's
        /// default comparer.
        /// </summary>
        private Dictionary<GenericInstanceType, bool> m_IsOpenGenericParameterCache = new Dictionary<GenericInstanceType, bool>();
        /// <summary>
        /// Memo for ResolveDefinition that also stores null results, so a reference that failed to
        /// resolve is not tried again.
        /// </summary>
        private Dictionary<TypeReference, TypeDefinition> m_TypeDefinitionCache = new Dictionary<TypeReference, TypeDefinition>(TypeReferenceComparer.Instance());
        /// <summary>
        /// Imported references for runtime types, keyed only by System.Type; GetTypeReference
        /// describes the effect.
        /// </summary>
        private Dictionary<System.Type, TypeReference> m_SystemTypeDefinitionCache = new Dictionary<System.Type, TypeReference>();
        /// <summary>
        /// Canonical ArrayType for each substituted element and rank, filled by BaseTypeFor so
        /// repeated substitutions return the same object.
        /// </summary>
        private Dictionary<ArrayTypeKey, ArrayType> m_ArrayTypes = new Dictionary<ArrayTypeKey, ArrayType>();
        /// <summary>
        /// Canonical ByReferenceType for each element type, filled by BaseTypeFor.
        /// </summary>
        private Dictionary<TypeReference, ByReferenceType> m_ByReferenceTypes = new Dictionary<TypeReference, ByReferenceType>(TypeReferenceComparer.Instance());
        /// <summary>
        /// Results of generic-instance substitution, keyed by the definition and the substituted
        /// arguments.
        /// </summary>
        private Dictionary<GenericInstanceKey, TypeReference> m_GenericInstanceTypes = new Dictionary<GenericInstanceKey, TypeReference>();

        /// <summary>
        /// Reads symbolCache and never creates a model. This is why BuildCacheAsync lists an
        /// exported type only when its definition already has a model.
        /// </summary>
        public bool TryGetCachedSymbol(TypeReference typeReference, out ReflectedType symbol)
        {
            if (symbolCache.TryGetValue(typeReference, out symbol))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the cached model, or creates one on a miss. A new model has only the flags set
        /// in CreateTypeModel. Its base type, members and attributes are added when BuildCacheAsync
        /// drains the pending queue, so during the build a caller cannot count on them yet.
        /// </summary>
        internal ReflectedType GetSymbol(TypeReference typeReference)
        {
            if (!TryGetCachedSymbol(typeReference, out var symbol))
            {
                symbol = CreateTypeModel(typeReference);
            }
            return symbol;
        }

        /// <summary>
        /// Collects the assembly files to read, each tagged with its source. It calls editor APIs
        /// (build settings, plugin importers, compilation pipeline), so BuildCacheAsync runs it on
        /// the main thread. Groups are added in this order: player assemblies, managed plugins,
        /// engine precompiled assemblies, and the system library paths for the current API
        /// compatibility level. Paths are not deduplicated here.
        /// </summary>
        private static List<(string path, AssemblySources source)> FindPrecompiledAssemblies()
        {
            var defHeaders = EditorUserBuildSettings.activeScriptCompilationDefines;
            var buildTarget = EditorUserBuildSettings.activeBuildTarget;
            var list = new List<(string path, AssemblySources source)>();
            foreach (var assembly in AssemblyRegistry.GetPlayerAssemblies())
            {
                var outputPath = assembly.outputPath;
                // Only outputs for which BuildAssemblyFilter.IsAssemblyFiltered returns true are
                // kept. Plugin asset paths get the same test further down.
                if (!BuildAssemblyFilter.IsAssemblyFiltered(outputPath))
                {
                    continue;
                }
                var asmDefJsonPath = CompilationPipeline.GetAssemblyDefinitionFilePathFromAssemblyName(assembly.name);
                // An assembly whose definition file belongs to a package is tagged Package. An
                // assembly with no definition file, or with one outside any package, is tagged
                // Player.
                var package = !string.IsNullOrEmpty(asmDefJsonPath) ? UnityEditor.PackageManager.PackageInfo.FindForAssetPath(asmDefJsonPath) : null;
                var assemblySource = package != null ? AssemblySources.Package : AssemblySources.Player;
                var fileName = Path.GetFullPath(outputPath);
                list.Add((fileName, assemblySource));
            }

            // Only managed plugins pass the checks below: native plugins and plugins excluded from
            // the build are skipped first.
            foreach (var pluginImporter in PluginImporter.GetImporters(buildTarget))
            {
                if (pluginImporter.isNativePlugin)
                {
                    continue;
                }
                if (!pluginImporter.ShouldIncludeInBuild())
                {
                    continue;
                }
                // Reads one platform setting for the active build target under the key
                // StringTable.GetString299(). A plugin whose value equals
                // StringTable.GetString13(), compared without regard to case, is skipped.
                var cpuArch = pluginImporter.GetPlatformData(buildTarget, StringTable.GetString299());
                if (string.Equals(cpuArch, StringTable.GetString13(), StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                // Drops plugins whose define constraints are not met by the active scripting
                // defines read at the top of the method.
                if (!CompilationPipeline.IsDefineConstraintsCompatible(defHeaders, pluginImporter.DefineConstraints))
                {
                    continue;
                }
                var assetPath = pluginImporter.assetPath;
                if (!BuildAssemblyFilter.IsAssemblyFiltered(assetPath))
                {
                    continue;
                }
                var fileName = Path.GetFullPath(assetPath);
                list.Add((fileName, AssemblySources.Precompiled));
            }
            // Engine precompiled paths that also appear in the editor set are left out, so only
            // engine-side assemblies are tagged UnityEngine. The HashSet makes each membership
            // test constant time.
            var builtInPaths = new HashSet<string>(CompilationPipeline.GetPrecompiledAssemblyPaths(CompilationPipeline.PrecompiledAssemblySources.UnityEditor));
            list.AddRange(CompilationPipeline.GetPrecompiledAssemblyPaths(CompilationPipeline.PrecompiledAssemblySources.UnityEngine)
                .Where(filePath => builtInPaths.Contains(filePath) == false)
                .Select(filePath => (FilePathUtility.ToPlatformSeparators(filePath), AssemblySources.UnityEngine)));

            var buildPipelineGroup = BuildPipeline.GetBuildTargetGroup(buildTarget);
            var namedBuildTarget = NamedBuildTarget.FromBuildTargetGroup(buildPipelineGroup);
            var apiCompatibility = PlayerSettings.GetApiCompatibilityLevel(namedBuildTarget);
            // Finds a type in the EditorGUI assembly by the name StringTable.GetString300(),
            // returning null instead of throwing when it is absent. The next step looks up a
            // public static method StringTable.GetString301() on that type and invokes it with the
            // API compatibility level. The result is cast to a string array of paths. If the type
            // is missing, the GetMethod call on null throws a NullReferenceException.
            var editorGUIType = typeof(EditorGUI).Assembly.GetType(StringTable.GetString300(), false);
            var internalMethod = editorGUIType.GetMethod(StringTable.GetString301(), System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public);
            var directories = (string[])internalMethod.Invoke(null, new object[] { apiCompatibility });
            // Paths that contain StringTable.GetString624() are excluded. The rest are converted
            // to platform separators and tagged SystemAssembly.
            list.AddRange(directories.Where(x => !x.Contains(StringTable.GetString624())).Select(filePath => (FilePathUtility.ToPlatformSeparators(filePath), AssemblySources.SystemAssembly)));
            return list;
        }

        /// <summary>
        /// Fills the given cache in place and returns it. It reads every gathered module and reuses
        /// unchanged assemblies. It builds models for rebuilt assemblies and drains the pending
        /// queue until every reachable type is initialized. The final steps add moved-from data,
        /// exported types and awaitable extension methods, and publish the assemblies sorted by
        /// source and then name.
        /// </summary>
        internal async Task<MetadataCache> BuildCacheAsync(MetadataCache cache)
        {
            var context = new BuildContext();
            context.Owner = this;
            metadataCache = cache;
            // FindPrecompiledAssemblies calls editor APIs that must run on the main thread, so the
            // method switches there first, whatever thread it was called from.
            await Awaitable.MainThreadAsync();
            var precompiledAssemblies = FindPrecompiledAssemblies();

            // Reading and parsing assemblies is moved off the main thread. All later work,
            // including writes to metadataCache, runs on a background thread.
            await Awaitable.BackgroundThreadAsync();
            // One resolver handles every read in this build, so referenced assemblies resolve
            // through the same set of registered assemblies. It is disposed when the block ends.
            using (var resolver = new CustomAssemblyResolver())
            {
                // list holds nodes whose assembly must be rebuilt from metadata. fileNameMap holds
                // every readable module, keyed by its assembly's simple name, and
                // ResolveDependencies uses it to find references.
                var list = new List<AssemblyNode>();
                context.Assemblies = new List<AssemblyInfo>();
                var fileNameMap = new Dictionary<string, AssemblyNode>();
                foreach (var assemblyTuple in precompiledAssemblies)
                {
                    var fileName = assemblyTuple.path;
                    // A file that cannot be read gives null here and is skipped without error.
                    var module = resolver.ReadAssemblyDefinition(fileName)?.MainModule;
                    if (module == null)
                    {
                        continue;
                    }

                    var name = module.Assembly.Name.Name;
                    var assemblyNode = new AssemblyNode()
                    {
                        Module = module,
                        Sources = assemblyTuple.source
                    };
                    // An existing AssemblyInfo is reused only when all three hold: its path is not
                    // marked pending in the cache, it came from the same full path, and its types
                    // were already built. Otherwise Assembly stays null, and that makes
                    // ResolveDependencies fail for this node.
                    if (!metadataCache.pendingPaths.Contains(fileName))
                    {
                        var existingAssembly = metadataCache.FindAssembly(name);
                        if (existingAssembly != null && existingAssembly.GetLocation() == fileName && existingAssembly.GetTypes() != null)
                        {
                            assemblyNode.Assembly = existingAssembly;
                        }
                    }
                    // The map is keyed by simple assembly name, so two files with the same
                    // assembly name make Add throw.
                    fileNameMap.Add(name, assemblyNode);
                }
                foreach (var kvp in fileNameMap)
                {
                    var assemblyNode = kvp.Value;
                    // A node keeps its reused assembly only when it and every reference found in
                    // the map can be reused; a failing reference clears the node's Assembly.
                    // Example: A references B and B's file is pending. B fails, so A's Assembly is
                    // cleared, and both land in the rebuild list.
                    if (assemblyNode.ResolveDependencies(fileNameMap))
                    {
                        assembliesByLocation.Add(assemblyNode.Assembly.GetLocation(), assemblyNode.Assembly);
                        context.Assemblies.Add(assemblyNode.Assembly);
                    }
                    else
                    {
                        var name = kvp.Key;
                        var module = assemblyNode.Module;
                        // Each assembly to rebuild gets a fresh AssemblyInfo tied to the cache.
                        // The loop below fills its types.
                        var assembly = new AssemblyInfo(name, module.Assembly.FullName, module.FileName, assemblyNode.Sources);
                        assembly.SetMetadataCache(metadataCache);
                        assembliesByLocation.Add(assembly.GetLocation(), assembly);
                        assemblyNode.Assembly = assembly;
                        list.Add(assemblyNode);
                    }
                }
                // Installs a pooled map as the pending queue before any model is created, so every
                // model made from here on is queued for initialization.
                pendingTypeModels = typeModelMapPool.Get();
                foreach (var info in list)
                {
                    var assembly = info.Assembly;
                    var module = info.Module;
                    List<ReflectedType> types = null;
                    foreach (var typeDefinition in module.GetAllTypes())
                    {
                        // Only public top-level types pass this filter. Nested types get their
                        // models through RegisterType from their declaring type.
                        // Compiler-generated types are skipped, and so are types with the full
                        // name StringTable.GetString625() or the name StringTable.GetString626().
                        if (typeDefinition.FullName == StringTable.GetString625() || typeDefinition.Name == StringTable.GetString626() || typeDefinition.IsNested || !typeDefinition.IsPublic || HasAttribute(typeDefinition.CustomAttributes, typeof(CompilerGeneratedAttribute)))
                        {
                            continue;
                        }
                        var typeModel = RegisterType(typeDefinition, ref context);
                        if (typeModel == null)
                        {
                            continue;
                        }
                        // The type whose full name matches StringTable.GetString627() is also
                        // stored as the cache's _SystemArrayType.
                        if (typeDefinition.FullName == StringTable.GetString627())
                        {
                            metadataCache._SystemArrayType = typeModel;
                        }

                        types ??= new List<ReflectedType>();
                        types.Add(typeModel);
                    }
                    if (types != null)
                    {
                        // Types are ordered by full name with string.CompareTo, which compares by
                        // the current culture. An assembly with no qualifying type gets an empty
                        // array, not null.
                        types.Sort((x, y) => x.FullName().CompareTo(y.FullName()));
                        assembly._Types = types.ToArray();
                    }
                    else
                    {
                        assembly._Types = Array.Empty<ReflectedType>();
                    }
                    context.Assemblies.Add(assembly);
                }
                // Drains the queue in rounds. The current map is set aside and a fresh one
                // installed before enumeration, because InitializeTypeMetadata calls GetSymbol,
                // which adds to pendingTypeModels. Adding to the map being enumerated would throw.
                // Example: initializing a type with a field of type List<int> queues models for
                // List<int> and int; the next round initializes those. The loop ends after a round
                // that queues nothing new.
                while (pendingTypeModels.Count > 0)
                {
                    var prevTypeModelMap = pendingTypeModels;
                    pendingTypeModels = typeModelMapPool.Get();
                    foreach (var kvp in prevTypeModelMap)
                    {
                        var typeReference = kvp.Key;
                        var typeModel = kvp.Value;
                        InitializeTypeMetadata(typeModel, typeReference);
                    }
                    // The drained map is cleared and returned to the pool. The last, empty map
                    // stays installed as pendingTypeModels.
                    typeModelMapPool.Release(prevTypeModelMap);
                }

                // Runs after the drain so that attributes and nested types are complete. Only
                // rebuilt assemblies are visited here; reused assemblies keep whatever moved-from
                // lookup they already had.
                foreach (var info in list)
                {
                    var assembly = info.Assembly;
                    var movedFromContext = new MovedFromContext();
                    movedFromContext.MovedFromTypes = new SerializableLookup<Core.TypeIdentity, ReflectedType>();
                    // GetTypes returns the top-level array built above, so only top-level types
                    // are registered by kind, while SearchForMovedFromAttribute still recurses
                    // into nested types. The kind checks are tried in order, and a type is added
                    // only under the first kind that matches.
                    foreach (var type in assembly.GetTypes())
                    {
                        SearchForMovedFromAttribute(type, ref movedFromContext);
                        if (type.IsArray())
                        {
                            metadataCache.AddArrayType(type);
                        }
                        else if (type.IsPointer())
                        {
                            metadataCache.AddPointerType(type);
                        }
                        else if (type.IsValueType())
                        {
                            metadataCache.AddByRefType(type);
                        }
                        else if (type.IsGenericType())
                        {
                            metadataCache.AddGenericType(type);
                        }
                    }
                    assembly.movedFromTypes = movedFromContext.MovedFromTypes;
                }

                // Builds the exported-type list for each rebuilt assembly. An exported type is
                // listed only if three things hold: its scope names an assembly already in
                // context.Assemblies, it resolves to a definition, and that definition already has
                // a model. No new model is created here.
                foreach (var info in list)
                {
                    var assembly = info.Assembly;
                    var module = info.Module;
                    if (!module.HasExportedTypes)
                    {
                        assembly._ExportedTypes = Array.Empty<ReflectedType>();
                        continue;
                    }
                    List<ReflectedType> exportedTypes = null;
                    foreach (var exportedType in module.ExportedTypes)
                    {
                        var exportedScope = FindAssemblyMetadataByName(exportedType.Scope.Name, ref context);
                        if (exportedScope == null)
                        {
                            continue;
                        }

                        // Resolve goes through the build's resolver. A forwarded type whose target
                        // cannot be found gives null and is skipped.
                        var typeDefinition = exportedType.Resolve();
                        if (typeDefinition == null)
                        {
                            continue;
                        }

                        if (TryGetCachedSymbol(typeDefinition, out var symbol))
                        {
                            exportedTypes ??= new List<ReflectedType>();
                            exportedTypes.Add(symbol);
                        }
                    }
                    if (exportedTypes != null)
                    {
                        exportedTypes.Sort((x, y) => x.FullName().CompareTo(y.FullName()));
                        assembly._ExportedTypes = exportedTypes.ToArray();
                    }
                    else
                    {
                        assembly._ExportedTypes = Array.Empty<ReflectedType>();
                    }
                }
                // The scan covers reused assemblies as well as rebuilt ones. It also sets
                // _AwaiterType on types that have a matching instance method, so it has to run
                // after every model's methods are filled.
                var extensionMethods = new List<PropertyAccessor>();
                foreach (var assembly in context.Assemblies)
                {
                    foreach (var type in assembly.GetTypes())
                    {
                        CollectExtensionMethods(type, extensionMethods);
                    }
                }

                // Assemblies are ordered first by source kind and then by name before being
                // published as an array.
                context.Assemblies.Sort((x, y) => x.GetSources() != y.GetSources() ? x.GetSources().CompareTo(y.GetSources()) : x.GetName().CompareTo(y.GetName()));
                metadataCache._Assemblies = context.Assemblies.ToArray();
                metadataCache._AwaitableExtensionMethods = extensionMethods.ToArray();
                // Called only after the assembly and extension-method arrays have been published.
                metadataCache.ClearPaths();
            }

            return metadataCache;
        }

        /// <summary>
        /// Find all the awaitable extension methods
        /// </summary>
        private static void CollectExtensionMethods(ReflectedType type, List<PropertyAccessor> extensionMethods)
        {
            // Only methods named StringTable.GetString302() that have a return parameter are
            // considered.
            foreach (PropertyAccessor methodInfo in type.GetMethods())
            {
                if (methodInfo.GetName() != StringTable.GetString302())
                {
                    continue;
                }
                if (methodInfo.GetReturnParameter() == null)
                {
                    continue;
                }

                // A static method marked [Extension] with exactly one parameter targets that
                // parameter's type. Any other method is considered only if it takes no parameters,
                // and it then targets its declaring type.
                var possibleAwaiterType = methodInfo.GetDeclaringType();
                var isExtension = false;
                if (methodInfo.IsStatic() && methodInfo.HasCustomAttribute(typeof(ExtensionAttribute), false) && methodInfo.GetParameters().Count == 1)
                {
                    possibleAwaiterType = methodInfo.GetParameters()[0].ParameterType;
                    isExtension = true;
                }
                else if (methodInfo.GetParameters().Count != 0)
                {
                    continue;
                }

                // When the return type is an awaiter, extension methods are collected into the
                // shared list. The parameterless case instead records the awaiter type on the
                // declaring type.
                var awaiterType = methodInfo.GetReturnParameter().ParameterType;
                if (awaiterType.IsAwaiter())
                {
                    if (isExtension)
                    {
                        extensionMethods.Add(methodInfo);
                    }
                    else
                    {
                        possibleAwaiterType._AwaiterType = awaiterType;
                    }
                }
            }
            // Nested types are visited recursively so that their methods are examined too.
            foreach (ReflectedType nestedType in type.NestedTypes())
            {
                CollectExtensionMethods(nestedType, extensionMethods);
            }
        }

        /// <summary>
        /// True for a public top-level type, or for a nested-public type whose declaring types are
        /// all visible in turn. Example: Outer is internal and Outer.Inner is nested-public. The
        /// recursion reaches Outer, which is neither public nor nested, so the answer is false.
        /// </summary>
        private static bool IsPubliclyVisible(TypeDefinition type)
        {
            if (type.IsPublic)
            {
                return true;
            }
            if (!type.IsNested || !type.IsNestedPublic)
            {
                return false;
            }
            return IsPubliclyVisible(type.DeclaringType);
        }

        /// <summary>
        /// For a generic parameter, a struct constraint means true. Otherwise, if it has
        /// constraints, only the first one decides. Parameters without constraints, and all other
        /// types, use Cecil's IsValueType.
        /// </summary>
        private static bool IsValueType(TypeReference type)
        {
            if (type is GenericParameter gp)
            {
                if (gp.HasNotNullableValueTypeConstraint)
                {
                    return true;
                }
                if (gp.HasConstraints)
                {
                    return gp.Constraints[0].ConstraintType.IsValueType;
                }
            }
            return type.IsValueType;
        }

        /// <summary>
        /// True if any argument is a generic parameter, an open generic instance (checked
        /// recursively), or a definition that still has generic parameters. The element of an array
        /// argument is checked instead of the array, one level deep. Example: Dictionary&lt;string,
        /// List&lt;T&gt;&gt; recurses into List&lt;T&gt;, finds T and gives true, while
        /// List&lt;int[]&gt; gives false. Results are memoized per instance.
        /// </summary>
        private bool IsOpenGenericParameter(GenericInstanceType t)
        {
            if (!m_IsOpenGenericParameterCache.TryGetValue(t, out var result))
            {
                result = false;
                foreach (var ga in t.GenericArguments)
                {
                    var gatc = ga;
                    if (gatc is ArrayType at)
                        gatc = at.ElementType;

                    if (gatc is GenericParameter)
                    {
                        result = true;
                        break;
                    }

                    if (gatc is GenericInstanceType git && IsOpenGenericParameter(git))
                    {
                        result = true;
                        break;
                    }

                    if (gatc is TypeDefinition && gatc.HasGenericParameters)
                    {
                        result = true;
                        break;
                    }
                }
                m_IsOpenGenericParameterCache.Add(t, result);
            }
            return result;
        }

        /// <summary>
        /// Builds the model for one reference and records it in both symbolCache and
        /// pendingTypeModels. Only shape flags are set here; the rest comes later from
        /// InitializeTypeMetadata. The by-ref, array, pointer and generic-instance branches call
        /// GetSymbol for their element first, so the element's model exists and is queued before
        /// the composite one. The owning assembly is found from the file name of the definition's
        /// module. If the definition cannot be resolved, the reference's own module is used.
        /// </summary>
        private TypeModel CreateTypeModel(TypeReference typeReference)
        {
            TypeReference definitionReference = ResolveDefinition(typeReference);
            if (definitionReference == null)
            {
                definitionReference = typeReference;
            }
            var module = definitionReference.Module;
            // A module with no entry yet gets an AssemblyInfo tagged AssemblySources.None, so
            // every model has an assembly.
            if (!assembliesByLocation.TryGetValue(module.FileName, out var assembly))
            {
                var newAssembly = new AssemblyInfo(module.Assembly.Name.Name, module.Assembly.FullName, module.FileName, AssemblySources.None);
                newAssembly.SetMetadataCache(metadataCache);
                assembly = newAssembly;
                assembliesByLocation.Add(assembly.GetLocation(), assembly);
            }

            TypeModel typeModel;
            if (typeReference is GenericParameter genericParameter)
            {
                // A generic parameter keeps its position, its attribute bits and the kind of its
                // owner. The Cecil enums are cast directly to the matching reflection and toolkit
                // enums.
                var parameterModel = new GenericParameterModel(typeReference.Name);
                parameterModel.SetMetadataCache(metadataCache);
                parameterModel.position = genericParameter.Position;
                parameterModel.genericAttributes = (System.Reflection.GenericParameterAttributes)genericParameter.Attributes;
                parameterModel.parameterKind = (LogicToolkit.Editors.GenericParameterType)genericParameter.Type;
                typeModel = parameterModel;
            }
            else if (typeReference is ByReferenceType byReferenceType)
            {
                var elementType = GetSymbol(NormalizeTypeReference(byReferenceType.ElementType));
                var byRefModel = new ByRefTypeModel(elementType);
                byRefModel.SetMetadataCache(metadataCache);
                typeModel = byRefModel;
            }
            else if (typeReference is ArrayType arrayType)
            {
                var elementType = GetSymbol(NormalizeTypeReference(arrayType.ElementType));
                var arrayModel = new ArrayTypeModel(elementType, arrayType.Rank);
                arrayModel.SetMetadataCache(metadataCache);
                typeModel = arrayModel;
            }
            else if (typeReference is PointerType pointerType)
            {
                var elementType = GetSymbol(NormalizeTypeReference(pointerType.ElementType));
                var pointerModel = new PointerTypeModel(elementType);
                pointerModel.SetMetadataCache(metadataCache);
                typeModel = pointerModel;
            }
            else if (typeReference is TypeDefinition typeDefinition)
            {
                // The Cecil attribute bits are cast to System.Reflection.TypeAttributes, with the
                // Forwarder and HasSecurity bits cleared. Both use the ECMA-335 values. An empty
                // namespace is stored as null.
                var attributes = (System.Reflection.TypeAttributes)(typeDefinition.Attributes & ~TypeAttributes.Forwarder);
                attributes &= ~System.Reflection.TypeAttributes.HasSecurity;
                var typeNamespace = typeReference.Namespace;
                if (string.IsNullOrEmpty(typeNamespace))
                {
                    typeNamespace = null;
                }
                // Every type definition, enum or not, is modelled as EnumTypeReference; enumFlag
                // is what tells enums apart.
                var definitionModel = new EnumTypeReference(typeReference.Name, typeNamespace);
                definitionModel.SetMetadataCache(metadataCache);
                definitionModel.primitiveFlag = typeReference.IsPrimitive;
                definitionModel.enumFlag = typeDefinition.IsEnum;
                definitionModel.genericDefinitionFlag = typeReference.HasGenericParameters;
                definitionModel.attributeFlags = attributes;
                typeModel = definitionModel;
            }
            else if (typeReference is GenericInstanceType genericInstanceType)
            {
                // The SubstitutedType only points at the model of the generic definition. Its
                // arguments are set later by ResolveGenericArguments during the drain.
                var resolvedDefinition = ResolveDefinition(genericInstanceType);
                System.Reflection.TypeAttributes attributes = 0;
                if (resolvedDefinition != null)
                {
                    attributes = (System.Reflection.TypeAttributes)(resolvedDefinition.Attributes & ~TypeAttributes.Forwarder);
                    attributes &= ~System.Reflection.TypeAttributes.HasSecurity;
                }
                var elementType = GetSymbol(NormalizeTypeReference(genericInstanceType.ElementType));
                var substitutedModel = new SubstitutedType(elementType);
                substitutedModel.SetMetadataCache(metadataCache);
                substitutedModel.attributeFlags = attributes;
                typeModel = substitutedModel;
            }
            else
            {
                // Remaining references become ReferencedType. These are plain references that did
                // not resolve, plus any other specification. Attributes stay 0 when the reference
                // cannot be resolved.
                var resolvedDefinition = ResolveDefinition(typeReference);
                System.Reflection.TypeAttributes attributes = 0;
                if (resolvedDefinition != null)
                {
                    attributes = (System.Reflection.TypeAttributes)(resolvedDefinition.Attributes & ~TypeAttributes.Forwarder);
                    attributes &= ~System.Reflection.TypeAttributes.HasSecurity;
                }
                var typeNamespace = typeReference.Namespace;
                if (string.IsNullOrEmpty(typeNamespace))
                {
                    typeNamespace = null;
                }
                var referencedModel = new ReferencedType(typeReference.Name, typeNamespace);
                referencedModel.SetMetadataCache(metadataCache);
                referencedModel.attributeFlags = attributes;
                typeModel = referencedModel;
            }
            // Add throws if the same reference, under TypeReferenceComparer, already has a model.
            // Callers therefore go through GetSymbol, or create each definition only once, as
            // RegisterType does.
            symbolCache.Add(typeReference, typeModel);
            pendingTypeModels.Add(typeReference, typeModel);
            typeModel._Assembly = assembly;
            typeModel.valueTypeFlag = IsValueType(typeReference);
            typeModel.nestedFlag = typeReference.IsNested;
            // The hash comes from the reference's metadata token, not from its name.
            typeModel.hashCodeValue = typeReference.MetadataToken.GetHashCode();
            return typeModel;
        }

        /// <summary>
        /// Caches the result, null included. Only AssemblyResolutionException is caught. Any other
        /// exception from Resolve reaches the caller, and nothing is cached for that reference.
        /// </summary>
        public TypeDefinition ResolveDefinition(TypeReference type)
        {
            if (!m_TypeDefinitionCache.TryGetValue(type, out var typeDefinition))
            {
                try
                {
                    typeDefinition = type.Resolve();
                }
                catch (AssemblyResolutionException)
                {
                    // A reference into an assembly that cannot be found stays unresolved.
                }
                m_TypeDefinitionCache.Add(type, typeDefinition);
            }

            return typeDefinition;
        }

        /// <summary>
        /// Plain references are swapped for their definitions. Definitions, generic parameters and
        /// type specifications such as arrays and generic instances are returned as they are. Null
        /// stays null. A reference that cannot be resolved is returned as it is.
        /// </summary>
        public TypeReference NormalizeTypeReference(TypeReference typeReference)
        {
            if (typeReference == null)
            {
                return null;
            }
            if (typeReference is TypeDefinition || typeReference is TypeSpecification ||
                typeReference is GenericParameter)
            {
                return typeReference;
            }
            return ResolveDefinition(typeReference) ?? typeReference;
        }

        /// <summary>
        /// Imports the runtime type into the given module on the first call. Later calls for the
        /// same type return that first reference, even when a different module is passed.
        /// </summary>
        private TypeReference GetTypeReference(ModuleDefinition module, System.Type type)
        {
            if (!m_SystemTypeDefinitionCache.TryGetValue(type, out var reference))
            {
                reference = module.ImportReference(type);
                m_SystemTypeDefinitionCache.Add(type, reference);
            }

            return reference;
        }

        /// <summary>
        /// Returns the base type in Cecil terms. A definition gives its declared BaseType, which is
        /// null when it declares none. An array gives System.Array and a generic parameter gives a
        /// type chosen from its constraints. A generic instance gives the base declared on its
        /// element's definition, not yet substituted. Anything else gives null.
        /// </summary>
        private TypeReference ResolveBaseType(TypeReference type)
        {
            if (type is TypeDefinition td)
            {
                return td.BaseType;
            }

            if (type is ArrayType)
            {
                return GetTypeReference(type.Module, typeof(System.Array));
            }

            // A struct constraint gives System.ValueType. Otherwise the first constraint that is a
            // class definition, or an instance of a class, wins; interface constraints are passed
            // over. With no class constraint the result is System.Object.
            if (type is GenericParameter gp)
            {
                if (gp.HasNotNullableValueTypeConstraint)
                {
                    return GetTypeReference(type.Module, typeof(System.ValueType));
                }

                foreach (var gpc in gp.Constraints)
                {
                    var gpType = NormalizeTypeReference(gpc.ConstraintType);
                    if (gpType is TypeDefinition def && def.IsClass)
                    {
                        return gpType;
                    }

                    if (gpType is GenericInstanceType git)
                    {
                        var resolvedBaseType = ResolveDefinition(git);
                        if (resolvedBaseType.IsClass)
                        {
                            // A self-referential constraint, such as T in class Node<T> where T :
                            // Node<T>, returns the definition Node`1 instead of the instance
                            // Node<T>.
                            if (gp.Owner == resolvedBaseType && IsGenericInstantiation(git, resolvedBaseType))
                            {
                                return resolvedBaseType;
                            }
                            return git;
                        }
                    }
                }

                return GetTypeReference(type.Module, typeof(object));
            }

            if (type is GenericInstanceType genericInstance)
            {
                // The base is returned as written in the definition, still in terms of the
                // definition's own parameters. ResolveTypeMetaData substitutes it afterwards.
                return ResolveDefinition(genericInstance.ElementType).BaseType;
            }

            return null;
        }

        /// <summary>
        /// A generic instance gives its arguments, normalized. An open definition gives its own
        /// parameters. Anything else gives an empty array, including an instance that has no
        /// arguments. Example: List&lt;int&gt; gives [model of int], and the List`1 definition
        /// gives [model of T].
        /// </summary>
        private ReflectedType[] ResolveGenericArguments(TypeReference type)
        {
            if (type is GenericInstanceType gen)
            {
                if (gen.HasGenericArguments)
                {
                    ReflectedType[] instanceArguments = new ReflectedType[gen.GenericArguments.Count];
                    for (int i = 0; i < gen.GenericArguments.Count; ++i)
                    {
                        var argumentType = gen.GenericArguments[i];
                        var expected = NormalizeTypeReference(argumentType);
                        instanceArguments[i] = GetSymbol(expected);
                    }

                    return instanceArguments;
                }
            }
            else if (type.HasGenericParameters)
            {
                ReflectedType[] instanceArguments = new ReflectedType[type.GenericParameters.Count];
                for (int i = 0; i < type.GenericParameters.Count; ++i)
                {
                    var argumentType = type.GenericParameters[i];
                    instanceArguments[i] = GetSymbol(argumentType);
                }

                return instanceArguments;
            }

            return Array.Empty<ReflectedType>();
        }

        /// <summary>
        /// True only when genType is td applied to td's own generic parameters, in order. Example:
        /// the reference List&lt;T&gt; inside List&lt;T&gt; gives true, while List&lt;int&gt;, or
        /// List&lt;U&gt; with U from another owner, gives false.
        /// </summary>
        private bool IsGenericInstantiation(GenericInstanceType genType, TypeDefinition td)
        {
            var element = NormalizeTypeReference(genType.ElementType);
            if (element != td)
                return false;
            for (int i = 0; i < genType.GenericArguments.Count; ++i)
            {
                var a = td.GenericParameters[i];
                if (!(genType.GenericArguments[i] is GenericParameter b))
                    return false;
                if (b != a)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Rewrites a member's type as seen from declaringType. Type parameters are replaced by the
        /// arguments of a generic-instance declaring type. Method parameters, and parameters under
        /// a declaring type that is not an instance, stay as they are. Arrays and by-refs are
        /// rebuilt only when their element changes. The rebuilt reference is memoized so later
        /// substitutions return the same object.
        /// </summary>
        private TypeReference BaseTypeFor(TypeReference type, TypeReference declaringType)
        {
            type = NormalizeTypeReference(type);
            if (type is TypeDefinition)
                return type;

            if (type is GenericInstanceType genTypeRef)
            {
                // An instance of the declaring definition applied to its own parameters collapses
                // to that definition. Example: a member of List<T> typed List<T> gives the
                // definition List`1.
                if (declaringType is TypeDefinition declaringTypeDef && IsGenericInstantiation(genTypeRef, declaringTypeDef))
                {
                    return declaringTypeDef;
                }

                if (IsOpenGenericParameter(genTypeRef))
                {
                    // genTypeRef is statically a GenericInstanceType, so this call binds to the
                    // overload below, which substitutes each argument.
                    return BaseTypeFor(genTypeRef, declaringType);
                }
                return type;
            }

            if (type is GenericParameter gp)
            {
                // Example: declaringType is Dictionary<string, int> and the member type is TValue
                // at position 1, which gives int, normalized.
                if (declaringType is GenericInstanceType declaringInstance && gp.Owner.GenericParameterType == GenericParameterType.Type)
                {
                    var argType = declaringInstance.GenericArguments[gp.Position];
                    return NormalizeTypeReference(argType);
                }
                return type;
            }

            if (type is ArrayType arrayRef)
            {
                TypeReference originalElementType = arrayRef.ElementType;
                TypeReference elementType = BaseTypeFor(originalElementType, declaringType);
                int rank = arrayRef.Rank;
                // Example: T[] seen from List<int> has the element int. The rank-1 int array is
                // looked up in m_ArrayTypes and created only on the first request.
                ArrayTypeKey key = new ArrayTypeKey(elementType, rank);
                if (elementType != originalElementType)
                {
                    if (!m_ArrayTypes.TryGetValue(key, out arrayRef))
                    {
                        arrayRef = new ArrayType(elementType, rank);
                        m_ArrayTypes.Add(key, arrayRef);
                    }

                    return arrayRef;
                }

                // When the element is unchanged, the original array is recorded as canonical if no
                // entry exists. The original is returned either way.
                if (!m_ArrayTypes.ContainsKey(key))
                {
                    m_ArrayTypes.Add(key, arrayRef);
                }

                return type;
            }

            // Uses the same scheme as arrays, keyed by the element alone.
            if (type is ByReferenceType refRef)
            {
                TypeReference originalElementType = refRef.ElementType;
                TypeReference elementType = BaseTypeFor(originalElementType, declaringType);
                if (elementType != originalElementType)
                {
                    if (!m_ByReferenceTypes.TryGetValue(elementType, out refRef))
                    {
                        refRef = new ByReferenceType(elementType);
                        m_ByReferenceTypes.Add(elementType, refRef);
                    }

                    return refRef;
                }
                else if (!m_ByReferenceTypes.ContainsKey(elementType))
                {
                    m_ByReferenceTypes.Add(elementType, refRef);
                }
                return type;
            }

            return type;
        }

        /// <summary>
        /// Substitutes every argument and returns one of three results, memoized by definition and
        /// substituted arguments. It returns the definition itself when each result is the
        /// definition's own parameter in its place. It returns the original instance when no
        /// argument changed. Otherwise it builds a new instance with MakeGenericInstanceType.
        /// Example: IEnumerable&lt;T&gt; seen from List&lt;int&gt; becomes IEnumerable&lt;int&gt;,
        /// created once and then reused.
        /// </summary>
        private TypeReference BaseTypeFor(GenericInstanceType type, TypeReference declaringType)
        {
            bool needCopy = false;
            bool isGenericArgumentsUnchanged = true;
            var typeDefinition = ResolveDefinition(type.ElementType);
            var genericArguments = typeListPool.Get();
            for (int i = 0; i < type.GenericArguments.Count; ++i)
            {
                var originalTypeRef = type.GenericArguments[i];
                var resultTypeRef = BaseTypeFor(originalTypeRef, declaringType);
                if (originalTypeRef != resultTypeRef)
                {
                    needCopy = true;
                }

                // An argument counts as unchanged only when the result is the exact parameter
                // object at the same index of the element's definition.
                if (!(resultTypeRef is GenericParameter genericParameter) ||
                    typeDefinition.GenericParameters[i] != genericParameter)
                {
                    isGenericArgumentsUnchanged = false;
                }
                genericArguments.Add(resultTypeRef);
            }

            var key = new GenericInstanceKey(typeDefinition, genericArguments);
            // On a hit the list goes back to the pool. On a miss the new key keeps the list, so it
            // must not be released.
            if (m_GenericInstanceTypes.TryGetValue(key, out var cachedResultTypeRef))
            {
                typeListPool.Release(genericArguments);
                return cachedResultTypeRef;
            }

            if (isGenericArgumentsUnchanged)
            {
                m_GenericInstanceTypes.Add(key, typeDefinition);
                return typeDefinition;
            }

            if (needCopy == false)
            {
                m_GenericInstanceTypes.Add(key, type);
                return type;
            }

            var result = typeDefinition.MakeGenericInstanceType(genericArguments.ToArray());
            m_GenericInstanceTypes.Add(key, result);
            return result;
        }

        /// <summary>
        /// Returns the model of the type's base, or null when ResolveBaseType gives none. A generic
        /// base is substituted against the type itself. Example: for the instance
        /// MyList&lt;int&gt;, whose definition derives from List&lt;T&gt;, the T belongs to MyList
        /// and becomes int, so the base is List&lt;int&gt;.
        /// </summary>
        private ReflectedType ResolveTypeMetaData(TypeReference type)
        {
            var baseType = NormalizeTypeReference(ResolveBaseType(type));
            if (baseType == null)
            {
                return null;
            }

            if (baseType is GenericInstanceType git)
            {
                baseType = BaseTypeFor(git, type);
            }
            return GetSymbol(baseType);
        }

        /// <summary>
        /// Matches by full name only, so any attribute type with that full name counts, whatever
        /// assembly defines it. An empty collection gives false.
        /// </summary>
        private static bool HasAttribute(Mono.Collections.Generic.Collection<CustomAttribute> attributes, System.Type attributeType)
        {
            var fullName = attributeType.FullName;
            foreach (var attribute in attributes)
            {
                if (attribute.AttributeType.FullName == fullName)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Each parameter type is normalized, one required-modifier wrapper is removed, and the
        /// result is substituted against declaringType before its model is looked up. A method
        /// without parameters gets the shared empty array.
        /// </summary>
        private void InitializeParameters(MethodDefinition method, TypeReference declaringType, MethodModelBase methodModel)
        {
            if (method.HasParameters)
            {
                var parameters = method.Parameters;
                var parameterModels = new ParameterModel[parameters.Count];
                for (int i = 0; i < parameters.Count; i++)
                {
                    var parameter = parameters[i];
                    var parameterType = NormalizeTypeReference(parameter.ParameterType);
                    if (parameterType is RequiredModifierType requiredModifier)
                    {
                        parameterType = requiredModifier.ElementType;
                    }
                    parameterType = BaseTypeFor(parameterType, declaringType);
                    var parameterModel = new ParameterModel();
                    parameterModel.Name = parameter.Name;
                    parameterModel.Attributes = (System.Reflection.ParameterAttributes)parameter.Attributes;
                    parameterModel._ParameterType = GetSymbol(parameterType);
                    parameterModel._CustomAttributes = CreateCustomAttributes(parameter.CustomAttributes);
                    parameterModel._Member = methodModel;
                    parameterModels[i] = parameterModel;
                }
                methodModel.parameters = parameterModels;
            }
            else
            {
                methodModel.parameters = Array.Empty<ParameterModel>();
            }
        }

        /// <summary>
        /// Fills one queued model. It is called only from the drain loop, so each GetSymbol call
        /// here can queue more models. It always sets generic arguments, constraints, the declaring
        /// type, the base type, the enum underlying type, interfaces, nested types and attributes.
        /// For ElementTypeBase and SubstitutedType models it stops there. All other models also get
        /// fields, properties, events, constructors and methods, each member list sorted by name.
        /// </summary>
        private void InitializeTypeMetadata(TypeModel typeModel, TypeReference typeReference)
        {
            typeModel._GenericArguments = ResolveGenericArguments(typeReference);
            if (typeReference is GenericParameter genericParameter)
            {
                typeModel.genericMethodParamFlag = genericParameter.Owner.GenericParameterType == GenericParameterType.Method;
                typeModel.genericTypeParamFlag = genericParameter.Owner.GenericParameterType == GenericParameterType.Type;
                typeModel.genericParamAttributes = (System.Reflection.GenericParameterAttributes)genericParameter.Attributes;
                if (genericParameter.HasConstraints)
                {
                    // Constraint models are built from the raw constraint types, without
                    // normalization or substitution.
                    var constraints = new List<ReflectedType>();
                    foreach (var constraint in genericParameter.Constraints)
                    {
                        constraints.Add(GetSymbol(constraint.ConstraintType));
                    }
                    typeModel._GenericParameterConstraints = constraints.ToArray();
                }
                else
                {
                    typeModel._GenericParameterConstraints = Array.Empty<ReflectedType>();
                }
            }
            else
            {
                typeModel._GenericParameterConstraints = Array.Empty<ReflectedType>();
            }

            var declaringType = NormalizeTypeReference(typeReference.DeclaringType);
            if (declaringType != null)
            {
                typeModel._DeclaringType = GetSymbol(declaringType);
            }
            typeModel._BaseType = ResolveTypeMetaData(typeReference);
            // Array, by-ref and pointer references have no definition of their own. The sections
            // below therefore see null and assign empty arrays.
            var typeDefinition = !(typeReference.IsArray || typeReference.IsByReference || typeReference.IsPointer) ? ResolveDefinition(typeReference) : null;

            if (typeModel.IsEnum() && typeModel is EnumTypeReference enumType)
            {
                var underlyingType = NormalizeTypeReference(typeDefinition.GetEnumUnderlyingType());
                if (underlyingType != null)
                {
                    enumType._EnumUnderlyingType = GetSymbol(underlyingType);
                }
            }

            if (typeDefinition?.HasInterfaces ?? false)
            {
                List<ReflectedType> interfaces = null;
                foreach (var implementation in typeDefinition.Interfaces)
                {
                    var interfaceType = NormalizeTypeReference(implementation.InterfaceType);
                    var interfaceDefinition = interfaceType as TypeDefinition ?? ResolveDefinition(interfaceType);
                    // An interface is left out if its definition resolves but is not publicly
                    // visible. Interfaces that cannot be resolved are kept.
                    if (interfaceDefinition != null && !IsPubliclyVisible(interfaceDefinition))
                    {
                        continue;
                    }
                    interfaces ??= new List<ReflectedType>();
                    interfaces.Add(GetSymbol(interfaceType));
                }
                typeModel._Interfaces = interfaces != null ? interfaces.ToArray() : Array.Empty<ReflectedType>();
            }
            else
            {
                typeModel._Interfaces = Array.Empty<ReflectedType>();
            }

            if (typeDefinition?.HasNestedTypes ?? false)
            {
                List<ReflectedType> nestedTypes = null;
                foreach (var nestedType in typeDefinition.NestedTypes)
                {
                    // Only nested-public types without the compiler-generated attribute are
                    // listed. RegisterType, by contrast, registers every nested-public type
                    // regardless of that attribute.
                    if (!nestedType.IsNestedPublic || HasAttribute(nestedType.CustomAttributes, typeof(CompilerGeneratedAttribute)))
                    {
                        continue;
                    }
                    nestedTypes ??= new List<ReflectedType>();
                    nestedTypes.Add(GetSymbol(nestedType));
                }
                typeModel._NestedTypes = nestedTypes != null ? nestedTypes.ToArray() : Array.Empty<ReflectedType>();
            }
            else
            {
                typeModel._NestedTypes = Array.Empty<ReflectedType>();
            }

            if (typeDefinition != null)
            {
                List<CustomAttributeRecord> customAttributes = null;
                var hasSerializableAttribute = false;
                if (typeDefinition.HasCustomAttributes)
                {
                    foreach (var customAttribute in typeDefinition.CustomAttributes)
                    {
                        var attributeType = NormalizeTypeReference(customAttribute.AttributeType);
                        var attributeDefinition = attributeType as TypeDefinition ?? ResolveDefinition(attributeType);
                        if (attributeDefinition != null && !IsPubliclyVisible(attributeDefinition))
                        {
                            continue;
                        }
                        try
                        {
                            // Records whether [Serializable] appears among the real attribute
                            // entries, matched by full name.
                            if (attributeType.FullName == typeof(SerializableAttribute).FullName)
                            {
                                hasSerializableAttribute = true;
                            }
                            customAttributes ??= new List<CustomAttributeRecord>();
                            customAttributes.Add(new CustomAttributeModel(this, customAttribute));
                        }
                        catch (Exception exception)
                        {
                            // A failing attribute is logged and skipped, and the rest of the type
                            // is still filled.
                            Debug.LogException(exception);
                            Debug.LogWarning(string.Concat(StringTable.GetString303(), attributeType.FullName, StringTable.GetString304(), typeReference.FullName));
                        }
                    }
                }
                // In metadata, Serializable is stored as a TypeAttributes bit rather than an
                // attribute entry. When the bit is set and no entry was seen, a record without
                // arguments is added so that attribute lookups still find it.
                if (typeDefinition.IsSerializable && !hasSerializableAttribute)
                {
                    try
                    {
                        var serializableType = GetTypeReference(typeDefinition.Module, typeof(SerializableAttribute));
                        customAttributes ??= new List<CustomAttributeRecord>();
                        customAttributes.Add(new CustomAttributeModel(this, serializableType, (IList<CustomAttributeArgument>)null));
                    }
                    catch (Exception exception)
                    {
                        Debug.LogException(exception);
                        Debug.LogWarning(string.Concat(StringTable.GetString303(), typeof(SerializableAttribute).FullName, StringTable.GetString304(), typeReference.FullName));
                    }
                }
                typeModel._CustomAttributes = customAttributes != null ? customAttributes.ToArray() : Array.Empty<CustomAttributeRecord>();
            }
            else
            {
                typeModel._CustomAttributes = Array.Empty<CustomAttributeRecord>();
            }

            // Models of type ElementTypeBase or SubstitutedType get no member arrays; those fields
            // keep whatever they already hold.
            if (typeModel is ElementTypeBase || typeModel is SubstitutedType)
            {
                return;
            }

            if (typeDefinition?.HasFields ?? false)
            {
                List<FieldRecord> fields = null;
                foreach (var field in typeDefinition.Fields)
                {
                    // Only public fields are listed. Each field is built in its own try block, so
                    // one that fails is logged and skipped.
                    if (!field.IsPublic)
                    {
                        continue;
                    }
                    try
                    {
                        var fieldType = NormalizeTypeReference(field.FieldType);
                        // The field type is substituted against the type being filled. A required
                        // modifier that appears after substitution is unwrapped and replaced by
                        // the resolved definition of its element.
                        fieldType = BaseTypeFor(fieldType, typeReference);
                        if (fieldType is RequiredModifierType)
                        {
                            fieldType = fieldType.GetElementType();
                            fieldType = ResolveDefinition(fieldType);
                        }
                        var fieldRecord = new FieldRecord();
                        fieldRecord.SetMetadataCache(metadataCache);
                        fieldRecord.SetName(field.Name);
                        fieldRecord._DeclaringType = typeModel;
                        fieldRecord.FieldAttributes = (System.Reflection.FieldAttributes)field.Attributes;
                        fieldRecord._CustomAttributes = CreateCustomAttributes(field.CustomAttributes);
                        fieldRecord._FieldType = GetSymbol(fieldType);
                        fields ??= new List<FieldRecord>();
                        fields.Add(fieldRecord);
                    }
                    catch (Exception exception)
                    {
                        Debug.LogException(exception);
                        Debug.LogWarning(string.Concat(StringTable.GetString305(), field.Name, StringTable.GetString304(), typeReference.FullName));
                    }
                }
                if (fields != null)
                {
                    fields.Sort((x, y) => x.GetName().CompareTo(y.GetName()));
                    typeModel._Fields = fields.ToArray();
                }
                else
                {
                    typeModel._Fields = Array.Empty<FieldRecord>();
                }
            }
            else
            {
                typeModel._Fields = Array.Empty<FieldRecord>();
            }

            if (typeDefinition?.HasProperties ?? false)
            {
                List<PropertyDescriptor> properties = null;
                foreach (var property in typeDefinition.Properties)
                {
                    // Indexers, meaning properties with parameters, are skipped, and a property
                    // needs at least one public accessor. An accessor model is built whenever the
                    // accessor exists, even if it is not public; canRead and canWrite record
                    // public visibility only.
                    if (property.HasParameters)
                    {
                        continue;
                    }
                    var getter = property.GetMethod;
                    var setter = property.SetMethod;
                    var canRead = getter != null && getter.IsPublic;
                    var canWrite = setter != null && setter.IsPublic;
                    if (!(canRead | canWrite))
                    {
                        continue;
                    }
                    try
                    {
                        var propertyType = NormalizeTypeReference(property.PropertyType);
                        if (propertyType is RequiredModifierType requiredModifier)
                        {
                            propertyType = requiredModifier.ElementType;
                        }
                        PropertyAccessor getMethod = null;
                        PropertyAccessor setMethod = null;
                        if (getter != null)
                        {
                            getMethod = CreateMethod(typeReference, getter, typeModel);
                        }
                        if (setter != null)
                        {
                            setMethod = CreateMethod(typeReference, setter, typeModel);
                        }
                        // The property counts as static if either accessor is static.
                        var isStatic = (getter != null && getter.IsStatic) || (setter != null && setter.IsStatic);
                        propertyType = BaseTypeFor(propertyType, typeReference);
                        var propertyDescriptor = new PropertyDescriptor();
                        propertyDescriptor.SetMetadataCache(metadataCache);
                        propertyDescriptor.SetName(property.Name);
                        propertyDescriptor._DeclaringType = typeModel;
                        propertyDescriptor._CustomAttributes = CreateCustomAttributes(property.CustomAttributes);
                        propertyDescriptor.SetAttributes((System.Reflection.PropertyAttributes)property.Attributes);
                        propertyDescriptor._PropertyType = GetSymbol(propertyType);
                        propertyDescriptor.SetCanRead(canRead);
                        propertyDescriptor.SetCanWrite(canWrite);
                        propertyDescriptor._GetMethod = getMethod;
                        propertyDescriptor._SetMethod = setMethod;
                        propertyDescriptor._HasDefaultValue = isStatic;
                        properties ??= new List<PropertyDescriptor>();
                        properties.Add(propertyDescriptor);
                    }
                    catch (Exception exception)
                    {
                        Debug.LogException(exception);
                        Debug.LogWarning(string.Concat(StringTable.GetString306(), property.Name, StringTable.GetString304(), typeReference.FullName));
                    }
                }
                if (properties != null)
                {
                    properties.Sort((x, y) => x.GetName().CompareTo(y.GetName()));
                    typeModel._Properties = properties.ToArray();
                }
                else
                {
                    typeModel._Properties = Array.Empty<PropertyDescriptor>();
                }
            }
            else
            {
                typeModel._Properties = Array.Empty<PropertyDescriptor>();
            }

            if (typeDefinition?.HasEvents ?? false)
            {
                List<EventRecord> events = null;
                foreach (var eventDefinition in typeDefinition.Events)
                {
                    var addMethod = eventDefinition.AddMethod;
                    var removeMethod = eventDefinition.RemoveMethod;
                    var canAdd = addMethod != null && addMethod.IsPublic;
                    var canRemove = removeMethod != null && removeMethod.IsPublic;
                    // Events are kept only when both the add and the remove method exist and are
                    // public.
                    if (!canAdd || !canRemove)
                    {
                        continue;
                    }
                    try
                    {
                        var isStatic = (addMethod != null && addMethod.IsStatic) || (removeMethod != null && removeMethod.IsStatic);
                        var eventType = NormalizeTypeReference(eventDefinition.EventType);
                        if (eventType is RequiredModifierType requiredModifier)
                        {
                            eventType = requiredModifier.ElementType;
                        }
                        eventType = BaseTypeFor(eventType, typeReference);
                        var eventRecord = new EventRecord();
                        eventRecord.SetMetadataCache(metadataCache);
                        eventRecord.SetName(eventDefinition.Name);
                        eventRecord._DeclaringType = typeModel;
                        eventRecord._CustomAttributes = CreateCustomAttributes(eventDefinition.CustomAttributes);
                        eventRecord.EventAttributes = (System.Reflection.EventAttributes)eventDefinition.Attributes;
                        eventRecord._EventHandlerType = GetSymbol(eventType);
                        eventRecord._IsStatic = isStatic;
                        events ??= new List<EventRecord>();
                        events.Add(eventRecord);
                    }
                    catch (Exception exception)
                    {
                        Debug.LogException(exception);
                        Debug.LogWarning(string.Concat(StringTable.GetString307(), eventDefinition.Name, StringTable.GetString304(), typeReference.FullName));
                    }
                }
                if (events != null)
                {
                    events.Sort((x, y) => x.GetName().CompareTo(y.GetName()));
                    typeModel._Events = events.ToArray();
                }
                else
                {
                    typeModel._Events = Array.Empty<EventRecord>();
                }
            }
            else
            {
                typeModel._Events = Array.Empty<EventRecord>();
            }

            // Types that are both abstract and sealed, that is static classes, get an empty
            // constructor list.
            if (typeDefinition != null && (!typeDefinition.IsAbstract || !typeDefinition.IsSealed))
            {
                List<MemberRecord> constructors = null;
                var hasDefaultConstructor = false;
                foreach (var constructor in typeDefinition.GetConstructors())
                {
                    if (!constructor.IsPublic)
                    {
                        continue;
                    }
                    try
                    {
                        var constructorRecord = new MemberRecord();
                        constructorRecord.SetMetadataCache(metadataCache);
                        constructorRecord.SetName(constructor.Name);
                        constructorRecord._DeclaringType = typeModel;
                        constructorRecord._CustomAttributes = CreateCustomAttributes(constructor.CustomAttributes);
                        constructorRecord.SetAttributes((System.Reflection.MethodAttributes)constructor.Attributes);
                        constructorRecord.SetHasGenericParameters(constructor.HasGenericParameters);
                        InitializeParameters(constructor, typeReference, constructorRecord);
                        // A public constructor with no parameters means no synthesized default
                        // constructor is needed.
                        if (constructorRecord.GetParameters().Count == 0)
                        {
                            hasDefaultConstructor = true;
                        }
                        constructors ??= new List<MemberRecord>();
                        constructors.Add(constructorRecord);
                    }
                    catch (Exception exception)
                    {
                        Debug.LogException(exception);
                        Debug.LogWarning(string.Concat(StringTable.GetString308(), typeReference.FullName));
                    }
                }
                // A value type without a declared public parameterless constructor gets a
                // synthesized public one, named StringTable.GetString309(), with no parameters and
                // no attributes. In C# a struct can always be created with its default value.
                if (!hasDefaultConstructor && typeDefinition.IsValueType)
                {
                    try
                    {
                        var defaultConstructor = new MemberRecord();
                        defaultConstructor.SetMetadataCache(metadataCache);
                        defaultConstructor.SetName(StringTable.GetString309());
                        defaultConstructor._DeclaringType = typeModel;
                        defaultConstructor._CustomAttributes = Array.Empty<CustomAttributeRecord>();
                        defaultConstructor.SetAttributes(System.Reflection.MethodAttributes.Public);
                        defaultConstructor.SetHasGenericParameters(typeReference.HasGenericParameters);
                        defaultConstructor.parameters = Array.Empty<ParameterModel>();
                        constructors ??= new List<MemberRecord>();
                        constructors.Add(defaultConstructor);
                    }
                    catch (Exception exception)
                    {
                        Debug.LogException(exception);
                        Debug.LogWarning(string.Concat(StringTable.GetString308(), typeReference.FullName));
                    }
                }
                typeModel._Constructors = constructors != null ? constructors.ToArray() : Array.Empty<MemberRecord>();
            }
            else
            {
                typeModel._Constructors = Array.Empty<MemberRecord>();
            }

            if (typeDefinition?.HasMethods ?? false)
            {
                List<PropertyAccessor> methods = null;
                foreach (var method in typeDefinition.Methods)
                {
                    // Methods must be public, non-constructor and non-generic, and must not carry
                    // the compiler-generated attribute. Each passing method is built separately,
                    // so a failure is logged and skips only that method.
                    if (!(method.IsPublic && !method.IsConstructor && !method.HasGenericParameters) || HasAttribute(method.CustomAttributes, typeof(CompilerGeneratedAttribute)))
                    {
                        continue;
                    }
                    try
                    {
                        var methodModel = CreateMethod(typeReference, method, typeModel);
                        methods ??= new List<PropertyAccessor>();
                        methods.Add(methodModel);
                    }
                    catch (Exception exception)
                    {
                        Debug.LogException(exception);
                        Debug.LogWarning(string.Concat(StringTable.GetString310(), method.Name, StringTable.GetString304(), typeReference.FullName));
                    }
                }
                if (methods != null)
                {
                    methods.Sort((x, y) => x.GetName().CompareTo(y.GetName()));
                    typeModel._Methods = methods.ToArray();
                }
                else
                {
                    typeModel._Methods = Array.Empty<PropertyAccessor>();
                }
            }
            else
            {
                typeModel._Methods = Array.Empty<PropertyAccessor>();
            }
        }

        /// <summary>
        /// Builds the model of a method declared on declaringType and owned by owner. The return
        /// type goes through the same normalize, unwrap and substitute steps as the parameters. It
        /// is stored as a nameless parameter with the Retval attribute, and the regular parameters
        /// are filled afterwards.
        /// </summary>
        private PropertyAccessor CreateMethod(TypeReference declaringType, MethodDefinition method, ReflectedType owner)
        {
            var methodModel = new PropertyAccessor();
            methodModel.SetMetadataCache(metadataCache);
            methodModel.SetName(method.Name);
            methodModel._DeclaringType = owner;
            methodModel._CustomAttributes = CreateCustomAttributes(method.CustomAttributes);
            methodModel.SetAttributes((System.Reflection.MethodAttributes)method.Attributes);
            methodModel.SetHasGenericParameters(method.HasGenericParameters);
            if (method.MethodReturnType != null)
            {
                var methodReturnType = method.MethodReturnType;
                var returnType = NormalizeTypeReference(methodReturnType.ReturnType);
                if (returnType is RequiredModifierType requiredModifier)
                {
                    returnType = requiredModifier.ElementType;
                }
                returnType = BaseTypeFor(returnType, declaringType);
                var returnParameter = new ParameterModel();
                returnParameter.Name = null;
                returnParameter.Attributes = System.Reflection.ParameterAttributes.Retval;
                returnParameter._ParameterType = GetSymbol(returnType);
                returnParameter._CustomAttributes = CreateCustomAttributes(methodReturnType.CustomAttributes);
                returnParameter._Member = methodModel;
                methodModel.SetReturnParameter(returnParameter);
            }
            InitializeParameters(method, declaringType, methodModel);
            return methodModel;
        }

        /// <summary>
        /// Builds attribute records, leaving out any attribute whose definition resolves but is not
        /// publicly visible. Attributes whose type cannot be resolved are kept. An empty input and
        /// a fully filtered input both give an empty array.
        /// </summary>
        private CustomAttributeRecord[] CreateCustomAttributes(Mono.Collections.Generic.Collection<CustomAttribute> customAttributes)
        {
            if (customAttributes.Count == 0)
            {
                return Array.Empty<CustomAttributeRecord>();
            }
            List<CustomAttributeRecord> result = null;
            foreach (var customAttribute in customAttributes)
            {
                var attributeType = NormalizeTypeReference(customAttribute.AttributeType);
                var attributeDefinition = attributeType as TypeDefinition ?? ResolveDefinition(attributeType);
                if (attributeDefinition != null && !IsPubliclyVisible(attributeDefinition))
                {
                    continue;
                }
                result ??= new List<CustomAttributeRecord>();
                result.Add(new CustomAttributeModel(this, customAttribute));
            }
            return result == null ? Array.Empty<CustomAttributeRecord>() : result.ToArray();
        }

        /// <summary>
        /// Records a type under its old identity when it carries [MovedFrom]. With one argument,
        /// that argument is the old namespace. Otherwise arguments 1, 2 and 3 are the old
        /// namespace, assembly and type name, and argument 0 is not read.
        /// </summary>
        private static void SearchForMovedFromAttribute(ReflectedType assemblyTypeNode, ref MovedFromContext movedFromContext)
        {
            var val = assemblyTypeNode.GetCustomAttribute(typeof(MovedFromAttribute), false);
            if (val != null)
            {
                string oldNamespace;
                string oldAssembly;
                string oldType;
                if (val.GetArguments().Count == 1)
                {
                    // A null value falls back to the type's current value. For the namespace, the
                    // final fallback is StringTable.GetString0().
                    oldNamespace = (string)val.GetArguments()[0].GetValue() ?? assemblyTypeNode.Namespace() ?? StringTable.GetString0();
                    oldAssembly = assemblyTypeNode.Assembly().GetName();
                    oldType = assemblyTypeNode.GetRelativeName();
                }
                else
                {
                    oldNamespace = (string)val.GetArguments()[1].GetValue() ?? assemblyTypeNode.Namespace() ?? StringTable.GetString0();
                    oldAssembly = (string)val.GetArguments()[2].GetValue() ?? assemblyTypeNode.Assembly().GetName();
                    oldType = (string)val.GetArguments()[3].GetValue() ?? assemblyTypeNode.GetRelativeName();
                }
                var key = new Core.TypeIdentity(oldAssembly, oldNamespace, oldType);
                // The indexer overwrites, so when two types claim the same old identity, the last
                // one visited wins.
                movedFromContext.MovedFromTypes[key] = assemblyTypeNode;
            }

            // Nested types are searched recursively, so moved nested types are recorded under the
            // top-level assembly's lookup.
            foreach (ReflectedType member in assemblyTypeNode.NestedTypes())
            {
                SearchForMovedFromAttribute(member, ref movedFromContext);
            }
        }

        /// <summary>
        /// Scans the assemblies linearly and returns the first one with a matching name, or null if
        /// there is none.
        /// </summary>
        private AssemblyInfo FindAssemblyMetadataByName(string assemblyName, ref BuildContext context)
        {
            foreach (var assembly in context.Assemblies)
            {
                if (assembly.GetName() == assemblyName)
                {
                    return assembly;
                }
            }
            return null;
        }

        /// <summary>
        /// Creates the model for a type and, for definitions, recursively for each nested-public
        /// type. Nested types therefore get models even though the top-level filter in
        /// BuildCacheAsync skipped them. Only the outer model is returned.
        /// </summary>
        private TypeModel RegisterType(TypeReference typeReference, ref BuildContext context)
        {
            var typeModel = CreateTypeModel(typeReference);
            if (typeReference is TypeDefinition typeDefinition)
            {
                foreach (var nestedType in typeDefinition.NestedTypes)
                {
                    if (!nestedType.IsNestedPublic)
                    {
                        continue;
                    }
                    RegisterType(nestedType, ref context);
                }
            }
            return typeModel;
        }

        /// <summary>
        /// A Cecil resolver that adds the directory of each file it reads to its search path. It
        /// also registers every assembly it reads, so references between gathered assemblies
        /// resolve to the definitions already loaded.
        /// </summary>
        private class CustomAssemblyResolver : DefaultAssemblyResolver
        {
            private readonly ReaderParameters readerParameters;
            private HashSet<string> searchDirectories = new HashSet<string>();

            public CustomAssemblyResolver()
            {
                // The reader parameters point back at this resolver, so references met while
                // reading or resolving use the same search directories and registered assemblies.
                readerParameters = new ReaderParameters() { AssemblyResolver = this };
            }

            public AssemblyDefinition ReadAssemblyDefinition(string fileName)
            {
                var directory = Path.GetDirectoryName(fileName);
                // HashSet.Add returns false for a directory seen before, so each directory is
                // added to the search path only once.
                if (searchDirectories.Add(directory))
                {
                    AddSearchDirectory(directory);
                }
                try
                {
                    var assembly = AssemblyDefinition.ReadAssembly(fileName, readerParameters);
                    if (assembly != null)
                    {
                        RegisterAssembly(assembly);
                    }
                    return assembly;
                }
                catch
                {
                    // Any exception while reading gives null, and BuildCacheAsync then skips the
                    // file.
                    return null;
                }
            }
        }

        /// <summary>
        /// One gathered module in the dependency check, together with the AssemblyInfo it will use.
        /// That assembly is either reused from the previous cache or created fresh for a rebuild.
        /// </summary>
        private class AssemblyNode
        {
            public AssemblyInfo Assembly;
            public AssemblySources Sources;
            public ModuleDefinition Module;
            /// <summary>
            /// The memoized result of ResolveDependencies; it stays null until the node has been
            /// decided.
            /// </summary>
            private bool? m_IsValid;

            /// <summary>
            /// Returns true when this node's assembly can be reused. A node without an assembly
            /// fails. Otherwise every referenced assembly found in the map must pass, and
            /// references absent from the map are ignored. A failure clears Assembly and is
            /// memoized. runningList holds the nodes on the current path, and meeting one of them
            /// again returns true without memoizing, so a cycle by itself does not cause failure.
            /// </summary>
            public bool ResolveDependencies(Dictionary<string, AssemblyNode> assemblyNodeMap, HashSet<AssemblyNode> runningList = null)
            {
                if (m_IsValid.HasValue)
                {
                    return m_IsValid.Value;
                }

                if (Assembly == null)
                {
                    m_IsValid = false;
                    return false;
                }

                runningList ??= new HashSet<AssemblyNode>();

                // Guards against cyclic assembly references.
                if (runningList.Add(this) == false)
                {
                    return true;
                }

                try
                {
                    foreach (var reference in Module.AssemblyReferences)
                    {
                        if (assemblyNodeMap.TryGetValue(reference.Name, out var referenceNode) &&
                            referenceNode.ResolveDependencies(assemblyNodeMap, runningList) == false)
                        {
                            Assembly = null;
                            m_IsValid = false;
                            return false;
                        }
                    }

                    m_IsValid = true;
                    return true;
                }
                finally
                {
                    // Removing the node on the way out keeps runningList a path rather than a
                    // visited set. A dependency reached by two routes is then checked on both, and
                    // the memo answers the second time.
                    runningList.Remove(this);
                }
            }
        }

        /// <summary>
        /// Key for canonical arrays: the element is compared with TypeReferenceComparer, and the
        /// rank must also match.
        /// </summary>
        private readonly struct ArrayTypeKey : IEquatable<ArrayTypeKey>
        {
            public readonly TypeReference ElementType;
            public readonly int Rank;

            public ArrayTypeKey(TypeReference elementType, int rank)
            {
                ElementType = elementType;
                Rank = rank;
            }

            public bool Equals(ArrayTypeKey other)
            {
                return TypeReferenceComparer.Instance().Equals(ElementType, other.ElementType) && Rank.Equals(other.Rank);
            }

            public override bool Equals(object obj)
            {
                return obj is ArrayTypeKey other && Equals(other);
            }

            public override int GetHashCode()
            {
                return HashCode.Combine(ElementType, Rank);
            }
        }

        /// <summary>
        /// Key for substituted generic instances. The definitions and the arguments are compared
        /// with != position by position, and the hash combines the definition's hash with each
        /// argument's. The list is stored, not copied, so it must not change once the key is in the
        /// cache.
        /// </summary>
        private readonly struct GenericInstanceKey : IEquatable<GenericInstanceKey>
        {
            private readonly TypeDefinition definition;
            private readonly List<TypeReference> arguments;

            public GenericInstanceKey(TypeDefinition definition, List<TypeReference> arguments)
            {
                this.definition = definition;
                this.arguments = arguments;
            }

            public bool Equals(GenericInstanceKey other)
            {
                if (definition != other.definition)
                {
                    return false;
                }
                if (arguments.Count != other.arguments.Count)
                {
                    return false;
                }
                for (int i = 0; i < arguments.Count; i++)
                {
                    if (arguments[i] != other.arguments[i])
                    {
                        return false;
                    }
                }
                return true;
            }

            public override bool Equals(object obj)
            {
                return obj is GenericInstanceKey other && Equals(other);
            }

            public override int GetHashCode()
            {
                var hash = definition.GetHashCode();
                foreach (var argument in arguments)
                {
                    hash = HashCode.Combine(hash, argument.GetHashCode());
                }
                return hash;
            }
        }

        /// <summary>
        /// Per-build state passed by ref. Assemblies collects every AssemblyInfo that ends up in
        /// the cache, and Owner is set to the builder running the build.
        /// </summary>
        private struct BuildContext
        {
            public List<AssemblyInfo> Assemblies;
            public MetadataCacheBuilder Owner;
        }
    }
}
