/*
 * Keeps an editor-side cache of reflected type models for compiled assemblies and managed plugins,
 * plus helpers that compare and build those models. The cache is one ScriptableObject, found among
 * loaded objects or else created hidden and unsaved. Compilation callbacks and an asset
 * postprocessor queue full assembly paths on it, and LoadAsync starts one shared build through
 * MetadataCacheBuilder after emptying the constructed-type lists. Array, pointer, by-ref and
 * generic instance models are interned in those lists, so substituting generic arguments returns
 * an existing model when its element, rank or arguments compare equal. The remaining types compare
 * runtime types with models, compare Mono.Cecil method references, describe array and by-ref
 * models, and turn Cecil custom attributes into argument records.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Connectors;
using Localization;
using Metadata;
using Reflection;

namespace LogicToolkit.Editors
{
	internal partial class MetadataCache : UnityEngine.ScriptableObject
	{
		/// <summary>
		/// Set lazily by Instance and kept, so later lookups skip the search over all loaded
		/// objects.
		/// </summary>
		private static MetadataCache _Instance;
		/// <summary>
		/// The shared build task. Null means the next LoadAsync starts a fresh build; Clear and
		/// every finished compilation pass set it back to null.
		/// </summary>
		private static System.Threading.Tasks.Task<MetadataCache> _CacheTask;

		/// <summary>
		/// Null until a build stores assemblies; GetAssemblies replaces null with an empty array.
		/// </summary>
		[UnityEngine.SerializeReference]
		internal AssemblyInfo[] _Assemblies;
		/// <summary>
		/// Becomes the base type of each array model that MakeArrayType creates, read at the moment
		/// of creation.
		/// </summary>
		[UnityEngine.SerializeReference]
		internal ReflectedType _SystemArrayType;
		/// <summary>
		/// Scanned in order by TryGetExtensionMethod; the first parameter of each entry is the
		/// extended type.
		/// </summary>
		[UnityEngine.SerializeReference]
		internal PropertyAccessor[] _AwaitableExtensionMethods;

		/// <summary>
		/// Runs when the editor loads and hooks both overloads: each compiled assembly queues its
		/// path, and each finished compilation pass drops the cached task.
		/// </summary>
		[UnityEditor.InitializeOnLoadMethod]
		static void Initialize()
		{
			UnityEditor.Compilation.CompilationPipeline.assemblyCompilationFinished += Initialize;
			UnityEditor.Compilation.CompilationPipeline.compilationFinished += Initialize;
		}

		/// <summary>
		/// The path is made absolute so that AddPath's duplicate check compares a single form of
		/// each assembly path.
		/// </summary>
		static void Initialize(string path, UnityEditor.Compilation.CompilerMessage[] messages)
		{
			var instance = Instance;
			var fullPath = System.IO.Path.GetFullPath(path);
			instance.AddPath(fullPath);
		}

		/// <summary>
		/// Forgets only the task; the instance and its queued paths stay, so the next LoadAsync
		/// rebuilds with them.
		/// </summary>
		static void Initialize(object o)
		{
			_CacheTask = null;
		}

		/// <summary>
		/// Searches all loaded objects first, hidden ones included, so an existing cache is reused.
		/// Unity's overloaded null check treats a destroyed instance as null, which leads to a
		/// replacement. A new instance is hidden from the hierarchy and never saved.
		/// </summary>
		private static MetadataCache Instance
		{
			get
			{
				if (_Instance == null)
				{
					_Instance = UnityEngine.Resources.FindObjectsOfTypeAll<MetadataCache>().FirstOrDefault();
					if (_Instance == null)
					{
						_Instance = UnityEngine.ScriptableObject.CreateInstance<MetadataCache>();
						_Instance.hideFlags = UnityEngine.HideFlags.HideInHierarchy | UnityEngine.HideFlags.DontSave;
					}
				}
				return _Instance;
			}
		}

		/// <summary>
		/// Under the lock, only the first caller after a reset clears the constructed types and
		/// starts a build. Every later caller gets that same task, even after it has completed.
		/// </summary>
		public static System.Threading.Tasks.Task<MetadataCache> LoadAsync()
		{
			lock (_Lock)
			{
				if (_CacheTask == null)
				{
					var builder = new MetadataCacheBuilder();
					// Emptied before the build so the Make methods cannot match models left over
					// from an earlier build.
					Instance.CacheClear();
					_CacheTask = builder.BuildCacheAsync(Instance);
				}
			}
			return _CacheTask;
		}

		/// <summary>
		/// Drops the assembly array and the task, so GetAssemblies yields an empty list and the
		/// next LoadAsync rebuilds. The constructed-type lists are left alone until that rebuild
		/// clears them.
		/// </summary>
		[Obfuscation(Exclude = true)]
		internal static void Clear()
		{
			var instance = Instance;
			if (instance != null && instance._Assemblies != null)
			{
				instance._Assemblies = null;
			}

			lock (_Lock)
			{
				_CacheTask = null;
			}
		}

		/// <summary>
		/// Absolute assembly paths queued by compilation callbacks and plugin imports, kept unique
		/// by AddPath and emptied only by ClearPaths.
		/// </summary>
		internal System.Collections.Generic.List<string> pendingPaths = new System.Collections.Generic.List<string>();
		/// <summary>
		/// Generic instances interned by MakeGenericType and searched linearly by
		/// FindMatchingGeneric.
		/// </summary>
		[UnityEngine.SerializeReference]
		internal System.Collections.Generic.List<ReflectedType> _GenericTypes = new System.Collections.Generic.List<ReflectedType>();
		[UnityEngine.SerializeReference]
		internal System.Collections.Generic.List<ReflectedType> _ArrayTypes = new System.Collections.Generic.List<ReflectedType>();
		[UnityEngine.SerializeReference]
		internal System.Collections.Generic.List<ReflectedType> _PointerTypes = new System.Collections.Generic.List<ReflectedType>();
		[UnityEngine.SerializeReference]
		internal System.Collections.Generic.List<ReflectedType> _ByRefTypes = new System.Collections.Generic.List<ReflectedType>();

		internal MetadataCache()
		{
		}

		/// <summary>
		/// Contains uses ordinal string equality, so two paths that differ only in letter case are
		/// both kept.
		/// </summary>
		internal void AddPath(string path)
		{
			if (!pendingPaths.Contains(path)) pendingPaths.Add(path);
		}

		internal void ClearPaths()
		{
			pendingPaths.Clear();
		}

		/// <summary>
		/// Writes the field on first use, so callers can iterate without a null check.
		/// </summary>
		public System.Collections.Generic.IReadOnlyList<AssemblyInfo> GetAssemblies() => _Assemblies ?? (_Assemblies = Array.Empty<AssemblyInfo>());

		/// <summary>
		/// Builds a key from the three strings and returns the hit from the first assembly, in
		/// array order, whose movedFromTypes map holds it. Returns null when no assembly has it or
		/// none are loaded.
		/// </summary>
		public ReflectedType FindType(string name, string assemblyName, string genericTypes)
		{
			var key = new Core.TypeIdentity(name, assemblyName, genericTypes);

			foreach (var assembly in GetAssemblies())
			{
				if (assembly.movedFromTypes.TryGetValue(key, out var type))
				{
					return type;
				}
			}

			return null;
		}

		/// <summary>
		/// Names are compared with ordinal equality and the first match wins. Unlike GetAssemblies,
		/// a null array is left as it is.
		/// </summary>
		public AssemblyInfo FindAssembly(string assemblyName)
		{
			if (_Assemblies == null) return null;

			foreach (var assembly in this._Assemblies)
			{
				if (assembly.GetName() == assemblyName) return assembly;
			}
			return null;
		}

		/// <summary>
		/// Returns null for an unknown assembly; otherwise the assembly's own lookup decides.
		/// </summary>
		public ReflectedType FindTypeInAssembly(string typeName, string assemblyName)
		{
			var assembly = this.FindAssembly(assemblyName);
			if (assembly == null)
			{
				return null;
			}
			return assembly.FindType(typeName);
		}

		/// <summary>
		/// With a null or empty namespace, the bare type name is looked up.
		/// </summary>
		public ReflectedType FindSerializedType(in SerializableType serializableType)
		{
			var name = serializableType.TypeNameValue();
			// Types are looked up as the namespace name, a separator and the type
			// name.
			if (!string.IsNullOrEmpty(serializableType.NamespaceValue()))
			{
				name = serializableType.NamespaceValue() + StringTable.GetString298() + name;
			}
			return this.FindTypeInAssembly(name, serializableType.AssemblyNameValue());
		}

		/// <summary>
		/// Returns false when no extension list is loaded. Otherwise the first extension, in array
		/// order, whose first parameter accepts the type wins, and the output is the awaiter result
		/// type of that method's return type, not the method itself.
		/// </summary>
		public bool TryGetExtensionMethod(ReflectedType type, out ReflectedType methodType)
		{
			if (_AwaitableExtensionMethods == null)
			{
				methodType = null;
				return false;
			}

			foreach (var awaitableExtension in _AwaitableExtensionMethods)
			{
				var extensionType = awaitableExtension.GetParameters()[0].ParameterType;
				if (AssignableTo(extensionType, type))
				{
					methodType = awaitableExtension.GetReturnParameter().ParameterType.GetAwaiterResultType();
					return true;
				}
			}

			methodType = null;
			return false;
		}

		/// <summary>
		/// Tries three stages: direct assignability, matching generic instances, then generic
		/// parameter constraints. For example, an extension on Task&lt;T&gt; tested against
		/// Task&lt;int&gt; passes the definition check, and T against int then passes the parameter
		/// branch when T has no constraints.
		/// </summary>
		private static bool AssignableTo(ReflectedType extensionType, ReflectedType type)
		{
			if (extensionType.IsAssignableFrom(type)) return true;
			// A type that contains generic parameters has unbound arguments, so nothing past direct
			// assignability can be proven for it.
			if (type.ContainsGenericParameters()) return false;

			// Both sides must be generic. The candidate's base chain is walked to the first type
			// built from the same definition, and that type's arguments are then checked pairwise,
			// with the extension's arguments as targets.
			if (extensionType.IsGenericType() && type.IsGenericType())
			{
				var extensionDefinition = extensionType.GenericTypeDefinition();
				var tempType = type;
				var flag = false;
				while (tempType != null)
				{
					if (tempType.IsGenericType() && tempType.GenericTypeDefinition() == extensionDefinition)
					{
						flag = true;
						break;
					}
					tempType = tempType.BaseType();
				}

				// When the walk runs off the chain, tempType is null, so this return must come
				// before GenericArguments is read from it.
				if (!flag) return false;

				var extensionParams = extensionType.GenericArguments();
				var typeParams = tempType.GenericArguments();

				// The loop runs over the extension's argument count, and each pair recurses, so
				// nested generics like Task<List<T>> are checked at every level.
				for (int i = 0; i < extensionParams.Count; i++)
				{
					var extra = extensionParams[i];
					var param = typeParams[i];
					if (!AssignableTo(extra, param))
					{
						return false;
					}
				}

				return true;
			}

			// Reached for a non-generic extension type, or for a generic one when the candidate is
			// not generic.
			if (extensionType.IsGenericParameter())
			{
				// The class and struct constraint flags are tested against IsValueType on the
				// candidate, and each failing flag rejects the candidate before the constraint
				// list is read.
				var parameterAttributes = extensionType.GenericParameterFlags();
				if ((parameterAttributes & GenericParameterAttributes.ReferenceTypeConstraint) != 0
					&& type.IsValueType()) return false;
				if ((parameterAttributes & GenericParameterAttributes.NotNullableValueTypeConstraint) != 0
					&& !type.IsValueType()) return false;

				{
					var constraints = extensionType.Constraints();
					foreach (var constraint in constraints)
					{
						if (!constraint.IsAssignableFrom(type)) return false;
					}
					return true;
				}
			}

			// Any other extension type that was not directly assignable fails.
			return false;
		}

		/// <summary>
		/// Scans linearly: the definition must compare equal to baseType, the argument counts must
		/// agree, and every argument must compare equal in order. The first hit is returned.
		/// </summary>
		private bool FindMatchingGeneric(ReflectedType baseType, IReadOnlyList<ReflectedType> genericParameters, out ReflectedType match)
		{
			for (int i = 0; i < _GenericTypes.Count; i++)
			{
				var genericType = _GenericTypes[i];
				if (genericType.GenericTypeDefinition() != baseType) continue;
				var genericParams = genericType.GenericArguments();
				if (genericParams.Count != genericParameters.Count)
				{
					continue;
				}
				var areMatches = true;
				for (int j = 0; j < genericParams.Count; j++)
				{
					var sParam = genericParams[j];
					var param = genericParameters[j];
					if (sParam != param)
					{
						areMatches = false;
						break;
					}
				}
				if (areMatches)
				{
					match = genericType;
					return true;
				}
			}

			match = null;
			return false;
		}

		/// <summary>
		/// Adds without checking for duplicates; MakeGenericType looks for a match first.
		/// </summary>
		internal void AddGenericType(ReflectedType genericType)
		{
			_GenericTypes.Add(genericType);
		}

		/// <summary>
		/// Returns the interned instance when one exists. Otherwise it builds a SubstitutedType
		/// that carries the definition's attribute flags and the given arguments.
		/// </summary>
		internal ReflectedType MakeGenericType(ReflectedType genericType, ReflectedType[] genericTypes)
		{
			if (!this.FindMatchingGeneric(genericType, genericTypes, out var match))
			{
				var substitutedType = new SubstitutedType(genericType);
				substitutedType.SetMetadataCache(this);
				substitutedType.attributeFlags = genericType.Attributes();
				substitutedType._GenericArguments = genericTypes;
				match = substitutedType;
				// The new type is registered once its arguments are set. Substituting the
				// declaring, base, interface and nested types may recurse into MakeGenericType for
				// this or other generics.
				this.AddGenericType(match);
				// The same argument list fills the related types. For example, a base Bar<T> of
				// Foo<T> becomes Bar<int> when building Foo<int>.
				substitutedType._DeclaringType = this.SubstituteGenerics(genericType.DeclaringType(), genericTypes);
				substitutedType._BaseType = this.SubstituteGenerics(genericType.BaseType(), genericTypes);
				substitutedType._Interfaces = this.SubstituteAll(genericType.Interfaces(), genericTypes);
				substitutedType._NestedTypes = this.SubstituteAll(genericType.NestedTypes(), genericTypes);
				// Custom attributes are copied from the definition without any substitution.
				substitutedType._CustomAttributes = genericType.GetCustomAttributes().ToArray();
			}
			return match;
		}

		// Array types
		private bool GenericArrayMatchingFound(ReflectedType elementType, int rank, out ReflectedType match)
		{
			// Rank is part of the key, so int[] and int[,] become separate models.
			var count = _ArrayTypes.Count;
			for (int i = 0; i < count; i++)
			{
				var arrayType = _ArrayTypes[i];
				if (arrayType.ElementType() == elementType && arrayType.Rank() == rank)
				{
					match = arrayType;
					return true;
				}
			}

			match = null;
			return false;
		}

		internal void AddArrayType(ReflectedType arrayType)
		{
			_ArrayTypes.Add(arrayType);
		}

		/// <summary>
		/// A new array model has no declaring type, takes its base from _SystemArrayType, and has
		/// empty interface, nested-type and attribute lists. It is interned so a repeat request
		/// with the same element and rank returns it.
		/// </summary>
		internal ReflectedType MakeArrayType(ReflectedType elementType, int rank)
		{
			if (!this.GenericArrayMatchingFound(elementType, rank, out var match))
			{
				var arrayType = new ArrayTypeModel(elementType, rank);
				arrayType.SetMetadataCache(this);
				arrayType._DeclaringType = null;
				arrayType._BaseType = _SystemArrayType;
				arrayType._Interfaces = Array.Empty<ReflectedType>();
				arrayType._NestedTypes = Array.Empty<ReflectedType>();
				arrayType._CustomAttributes = Array.Empty<CustomAttributeRecord>();
				match = arrayType;
				this.AddArrayType(match);
			}
			return match;
		}

		// Pointer types
		private bool GenericPointerMatchingFound(ReflectedType elementType, out ReflectedType match)
		{
			// Pointer models are keyed by their element type alone.
			var count = _PointerTypes.Count;
			for (int i = 0; i < count; i++)
			{
				var pointerType = _PointerTypes[i];
				if (pointerType.ElementType() == elementType)
				{
					match = pointerType;
					return true;
				}
			}

			match = null;
			return false;
		}

		internal void AddPointerType(ReflectedType pointerType)
		{
			_PointerTypes.Add(pointerType);
		}

		/// <summary>
		/// Pointer models have no base type and empty member lists, and each is interned for reuse.
		/// </summary>
		internal ReflectedType MakePointerType(ReflectedType elementType)
		{
			if (!this.GenericPointerMatchingFound(elementType, out var match))
			{
				var pointerType = new PointerTypeModel(elementType);
				pointerType.SetMetadataCache(this);
				pointerType._DeclaringType = null;
				pointerType._BaseType = null;
				pointerType._Interfaces = Array.Empty<ReflectedType>();
				pointerType._NestedTypes = Array.Empty<ReflectedType>();
				pointerType._CustomAttributes = Array.Empty<CustomAttributeRecord>();
				match = pointerType;
				this.AddPointerType(match);
			}
			return match;
		}

		// Byref types
		private bool GenericByRefMatchingFound(ReflectedType elementType, out ReflectedType match)
		{
			// By-ref models are keyed by their element type alone.
			var count = _ByRefTypes.Count;
			for (int i = 0; i < count; i++)
			{
				var byRefType = _ByRefTypes[i];
				if (byRefType.ElementType() == elementType)
				{
					match = byRefType;
					return true;
				}
			}

			match = null;
			return false;
		}

		internal void AddByRefType(ReflectedType byRefType)
		{
			_ByRefTypes.Add(byRefType);
		}

		/// <summary>
		/// Built like pointer models, with no base type and empty lists, and interned the same way.
		/// </summary>
		internal ReflectedType MakeByRefType(ReflectedType elementType)
		{
			if (!this.GenericByRefMatchingFound(elementType, out var match))
			{
				var byRefType = new ByRefTypeModel(elementType);
				byRefType.SetMetadataCache(this);
				byRefType._DeclaringType = null;
				byRefType._BaseType = null;
				byRefType._Interfaces = Array.Empty<ReflectedType>();
				byRefType._NestedTypes = Array.Empty<ReflectedType>();
				byRefType._CustomAttributes = Array.Empty<CustomAttributeRecord>();
				match = byRefType;
				this.AddByRefType(match);
			}
			return match;
		}

		// Resolving
		internal ReflectedType SubstituteGenerics(ReflectedType type, IReadOnlyList<ReflectedType> genericParameters)
		{
			// Null passes through, so a missing declaring or base type stays null in
			// MakeGenericType.
			if (type == null) return null;
			if (type.IsGenericParameter())
			{
				// A generic parameter is replaced by the argument at its position; position 1 with
				// arguments [string, int] gives int.
				return genericParameters[type.GenericParameterPosition()];
			}

			// Only types that still hold open parameters are rebuilt; closed types such as int or
			// List<string> are returned unchanged. For example, T[] with [int] substitutes the
			// element to int, then MakeArrayType(int, 1) returns the interned int[].
			if (type.ContainsGenericParameters())
			{
				if (type.IsArray())
				{
					var elementType = this.SubstituteGenerics(type.ElementType(), genericParameters);
					var rank = type.Rank();
					return this.MakeArrayType(elementType, rank);
				}

				if (type.IsPointer())
				{
					var elementType = this.SubstituteGenerics(type.ElementType(), genericParameters);
					return this.MakePointerType(elementType);
				}

				if (type.IsByReference())
				{
					var elementType = this.SubstituteGenerics(type.ElementType(), genericParameters);
					return this.MakeByRefType(elementType);
				}

				if (type.IsGenericType())
				{
					// Arguments are substituted first, so Dictionary<string, T> with [int] becomes
					// the interned Dictionary<string, int>.
					var genericTypesArray = this.SubstituteAll(type.GenericArguments(), genericParameters);
					// A generic type with no generic type definition is treated as its own definition.
					var baseType = type.GenericTypeDefinition() ?? type;
					return this.MakeGenericType(baseType, genericTypesArray);
				}
			}
			return type;
		}

		/// <summary>
		/// Keeps element order and returns a new array, or the shared empty array when types is
		/// empty. The list itself must not be null, since its Count is read.
		/// </summary>
		internal ReflectedType[] SubstituteAll(IReadOnlyList<ReflectedType> types, IReadOnlyList<ReflectedType> genericParameters)
		{
			if (types.Count > 0)
			{
				var genericTypesArray = new ReflectedType[types.Count];
				for (int i = 0; i < types.Count; i++)
				{
					var type = types[i];
					genericTypesArray[i] = this.SubstituteGenerics(type, genericParameters);
				}
				return genericTypesArray;
			}
			else
			{
				return Array.Empty<ReflectedType>();
			}
		}

		/// <summary>
		/// Empties only the four constructed-type lists; assemblies and queued paths stay.
		/// </summary>
		private void CacheClear()
		{
			_GenericTypes.Clear();
			_ArrayTypes.Clear();
			_PointerTypes.Clear();
			_ByRefTypes.Clear();
		}

		/// <summary>
		/// Guards _CacheTask in LoadAsync and Clear. Static initializers run before first use of
		/// the class, so its position after those methods does not matter.
		/// </summary>
		private static object _Lock = new object();

		/// <summary>
		/// Unity calls OnPostprocessAllAssets after imports finish. Only imported assets are
		/// examined; deleted and moved ones are ignored.
		/// </summary>
		private class PluginImportPostprocessor : UnityEditor.AssetPostprocessor
		{
			private static void OnPostprocessAllAssets(string[] importedAssets, string[] deletedAssets,
				string[] movedAssets, string[] movedFromAssetPaths)
			{
				var instance = Instance;
				foreach (var path in importedAssets)
				{
					// The extension is compared case-insensitively with a string-table value. Past
					// that check, only plugin importers for non-native plugins queue their
					// absolute path.
					if (StringTable.GetString493().Equals(System.IO.Path.GetExtension(path), System.StringComparison.OrdinalIgnoreCase))
					{
						var assetImporter = UnityEditor.AssetImporter.GetAtPath(path);
						if (assetImporter is UnityEditor.PluginImporter pluginImporter)
						{
							if (!pluginImporter.isNativePlugin)
							{
								var assemblyPath = pluginImporter.assetPath;
								var fullPath = System.IO.Path.GetFullPath(assemblyPath);
								instance.AddPath(fullPath);
							}
						}
					}
				}
			}
		}
	}
}

namespace Metadata
{
	/// <summary>
	/// Extension methods that compare a runtime Type against ReflectedType models.
	/// </summary>
	internal static class TypeExtensions
	{
		/// <summary>
		/// Checks in order: equality, derivation, interface implementation when the type is an
		/// interface, then constraints when it is a generic parameter. In that last case every
		/// constraint must match recursively, and a parameter with no constraints matches anything.
		/// </summary>
		public static bool MatchesModel(this Type type, ReflectedType otherType)
		{
			if (otherType == null) return false;
			if (otherType.Equals(type)) return true; // same type
			if (otherType.IsDerivedFrom(type)) return true; // base class
			// An interface is matched by checking whether the model implements it, not by walking a
			// class hierarchy.
			if (type.IsInterface) return otherType.ImplementsInterface(type);
			if (type.IsGenericParameter)
			{
				var constraints = type.GetGenericParameterConstraints();
				for (int i = 0; i < constraints.Length; i++)
				{
					if (!constraints[i].MatchesModel(otherType)) return false;
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Strict derivation: the same type gives false, so only proper base types found by walking
		/// BaseType count.
		/// </summary>
		public static bool IsDerivedFrom(this Type type, ReflectedType otherType)
		{
			if (type == otherType) return false; // same type

			while (type != null)
			{
				if (type == otherType) return true;
				type = type.BaseType;
			}

			return false;
		}

		/// <summary>
		/// Walks the class chain and, at each level, checks the listed interfaces and recursively
		/// their own interfaces, so an interface inherited at any depth is found. Null entries are
		/// skipped.
		/// </summary>
		public static bool ImplementsInterface(this Type type, ReflectedType interfaceType)
		{
			var currentHierarchy = type;
			while (currentHierarchy != null)
			{
				var interfaces = currentHierarchy.GetInterfaces();
				if (interfaces != null)
				{
					for (int j = 0; j < interfaces.Length; j++)
					{
						var @interface = interfaces[j];
						if (@interface == interfaceType || (@interface != null && ImplementsInterface(@interface, interfaceType)))
						{
							return true;
						}
					}
				}
				currentHierarchy = currentHierarchy.BaseType;
			}
			return false;
		}
	}
}

namespace Connectors
{
	/// <summary>
	/// Keeps raw MethodAttributes; IsStatic and IsSpecialName are flag tests, so Public | Static
	/// gives IsStatic true.
	/// </summary>
	internal abstract class MethodModelBase : MemberInfoBase
	{
		private MethodAttributes _Attributes;
		/// <summary>
		/// GetParameters returns this array directly, and it stays null until something sets it.
		/// </summary>
		internal ParameterModel[] parameters;
		private bool _HasGenericParameters;

		public MethodAttributes GetAttributes() => _Attributes;

		internal void SetAttributes(MethodAttributes value) => _Attributes = value;

		public IReadOnlyList<ParameterModel> GetParameters() => parameters;

		public override bool IsStatic() => (GetAttributes() & MethodAttributes.Static) != 0;
		public bool IsSpecialName() => (GetAttributes() & MethodAttributes.SpecialName) != 0;
		public bool HasGenericParameters() => _HasGenericParameters;
		internal void SetHasGenericParameters(bool value) => _HasGenericParameters = value;

		protected MethodModelBase()
		{
		}
	}
}

namespace Metadata
{
	using Mono.Cecil;

	/// <summary>
	/// Equality comparer for Cecil method references, for use as dictionary or set keys.
	/// </summary>
	internal sealed class MethodReferenceComparer : EqualityComparer<MethodReference>
	{
		private static MethodReferenceComparer _default;

		/// <summary>
		/// Creates one shared instance lazily without a lock; `new` hides the base class's Default.
		/// </summary>
		public static new MethodReferenceComparer Default()
		{
			return _default ?? (_default = new MethodReferenceComparer());
		}

		public override bool Equals(MethodReference x, MethodReference y)
		{
			return AreEqual(x, y);
		}

		public override int GetHashCode(MethodReference obj)
		{
			return ComputeHash(obj);
		}

		/// <summary>
		/// Runs cheap checks first: same reference, HasThis, whether parameters and generic
		/// parameters exist, parameter count, name and declaring type. Generic instance arguments
		/// are compared next, and resolving both to their definitions settles the rest. Parameter
		/// types are not compared directly, so same-count overloads are told apart only by Resolve.
		/// </summary>
		public static bool AreEqual(MethodReference a, MethodReference b)
		{
			if (a == b)
				return true;

			if (a.HasThis != b.HasThis)
				return false;

			if (a.HasParameters != b.HasParameters)
				return false;

			if (a.HasGenericParameters != b.HasGenericParameters)
				return false;

			if (a.Parameters.Count != b.Parameters.Count)
				return false;

			if (a.Name != b.Name)
				return false;

			if (!TypeReferenceComparer.AreEqual(a.DeclaringType, b.DeclaringType))
				return false;

			var aGenericInstance = a as GenericInstanceMethod;
			var bGenericInstance = b as GenericInstanceMethod;
			// When only one side is a generic instance, the two are unequal.
			if (aGenericInstance != null || bGenericInstance != null)
			{
				if (aGenericInstance == null || bGenericInstance == null)
					return false;

				if (aGenericInstance.GenericArguments.Count != bGenericInstance.GenericArguments.Count)
					return false;

				for (var i = 0; i < aGenericInstance.GenericArguments.Count; i++)
					if (!TypeReferenceComparer.AreEqual(aGenericInstance.GenericArguments[i], bGenericInstance.GenericArguments[i]))
						return false;
			}

			if (a.Resolve() != b.Resolve())
				return false;

			return true;
		}

		/// <summary>
		/// Compares shape only: instance-ness, parameter and generic parameter counts, then
		/// parameter types in order and the return type. Name and declaring type are ignored.
		/// </summary>
		public static bool HaveSameSignature(MethodReference a, MethodReference b)
		{
			if (a.HasThis != b.HasThis)
				return false;

			if (a.Parameters.Count != b.Parameters.Count)
				return false;

			if (a.GenericParameters.Count != b.GenericParameters.Count)
				return false;

			for (var i = 0; i < a.Parameters.Count; i++)
				if (!TypeReferenceComparer.AreEqual(a.Parameters[i].ParameterType, b.Parameters[i].ParameterType))
					return false;

			if (!TypeReferenceComparer.AreEqual(a.ReturnType, b.ReturnType))
				return false;

			return true;
		}

		/// <summary>
		/// For a generic instance, starts from the element method's hash and folds in each argument
		/// as hash * 486187739 + argument hash. Otherwise it combines the declaring type hash with
		/// the name hash. Parameters are not hashed, so overloads share a hash and AreEqual
		/// separates them.
		/// </summary>
		public static int ComputeHash(MethodReference a)
		{
			var genericInstanceMethod = a as GenericInstanceMethod;

			if (genericInstanceMethod != null)
			{
				var hashCode = ComputeHash(genericInstanceMethod.ElementMethod);

				for (int i = 0; i < genericInstanceMethod.GenericArguments.Count; i++)
					hashCode = hashCode * 486187739 + TypeReferenceComparer.ComputeHash(genericInstanceMethod.GenericArguments[i]);

				return hashCode;
			}

			return TypeReferenceComparer.ComputeHash(a.DeclaringType) * 486187739 + a.Name.GetHashCode();
		}
	}
}

namespace Connectors
{
	/// <summary>
	/// Array model whose attribute flags are fixed to Public, Sealed and Serializable, whatever the
	/// element type.
	/// </summary>
	[Serializable]
	internal class ArrayTypeModel : ElementTypeBase
	{
		private int _Rank;
		public override bool IsArray() => true;
		public override int Rank() => _Rank;
		public override string Namespace()
		{
			var baseElementType = ElementType();
			// Arrays of closed nested types report no namespace.
			if (!baseElementType.IsGenericParameter() && baseElementType.IsNested())
			{
				return null;
			}
			return base.Namespace();
		}

		public ArrayTypeModel(ReflectedType elementType, int rank) : base(elementType)
		{
			this.attributeFlags = TypeAttributes.Public | TypeAttributes.Sealed | TypeAttributes.Serializable;
			this._Rank = rank;
		}

		/// <summary>
		/// Writes rank - 1 commas inside brackets: rank 1 gives "[]" and rank 3 gives "[,,]".
		/// </summary>
		protected override void AppendSuffix(StringBuilder nameBuilder)
		{
			nameBuilder.Append('[');
			for (int i = 0; i < Rank() - 1; i++)
			{
				nameBuilder.Append(',');
			}
			nameBuilder.Append(']');
		}

		/// <summary>
		/// Reports no generic arguments, even when the element type is generic.
		/// </summary>
		public override IReadOnlyList<ReflectedType> GenericArguments()
		{
			return Array.Empty<ReflectedType>();
		}
	}

	/// <summary>
	/// By-ref model that copies the element's attribute flags and writes "&amp;" as its name
	/// suffix.
	/// </summary>
	[Serializable]
	internal class ByRefTypeModel : ElementTypeBase
	{
		public override bool IsByReference() => true;
		/// <summary>
		/// Gives null when the element is a generic parameter; otherwise the base implementation's
		/// name is used.
		/// </summary>
		public override string AssemblyQualifiedName()
		{
			var type = ElementType();
			if (type.IsGenericParameter())
			{
				return null;
			}
			return base.AssemblyQualifiedName();
		}

		public ByRefTypeModel(ReflectedType elementType) : base(elementType)
		{
			this.attributeFlags = elementType.Attributes();
		}

		protected override void AppendSuffix(StringBuilder nameBuilder)
		{
			nameBuilder.Append('&');
		}
	}
}

namespace Reflection
{
	using Mono.Cecil;

	/// <summary>
	/// Turns a Cecil custom attribute into a model of its type plus argument values, resolving
	/// every type reference through the builder.
	/// </summary>
	[Serializable]
	internal class CustomAttributeModel : CustomAttributeRecord
	{
		[UnityEngine.SerializeReference] private ReflectedType _AttributeType;
		private ArgumentValue[] _ConstructorArguments;
		public override ReflectedType GetAttributeType() => _AttributeType;
		public override IReadOnlyList<ArgumentValue> GetArguments() => _ConstructorArguments;

		/// <summary>
		/// For each argument, unwraps one nested argument and turns type references into model
		/// symbols. Lists become nested ArgumentValue arrays, primitives and strings are kept, and
		/// any other value is kept but logged. The argument's own type is then normalized and
		/// resolved too.
		/// </summary>
		private static ArgumentValue[] CreateArgumentValues(MetadataCacheBuilder builder,
			System.Collections.Generic.IList<Mono.Cecil.CustomAttributeArgument> constructorArguments)
		{
			if (constructorArguments.Count == 0) return Array.Empty<ArgumentValue>();

			var list = new System.Collections.Generic.List<ArgumentValue>();
			for (int i = 0; i < constructorArguments.Count; i++)
			{
				var arg = constructorArguments[i];
				var argType = arg.Type;
				var value = arg.Value;
				// Only one level of wrapping is removed, and the inner argument's type replaces
				// the outer one.
				if (value is Mono.Cecil.CustomAttributeArgument nestedArg)
				{
					argType = nestedArg.Type;
					value = nestedArg.Value;
				}

				var asTypeReference = value as TypeReference;
				if (asTypeReference != null)
				{
					asTypeReference = builder.NormalizeTypeReference(asTypeReference);
					value = builder.GetSymbol(asTypeReference);
				}
				else if (value is System.Collections.Generic.IList<Mono.Cecil.CustomAttributeArgument> listArguments)
				{
					// The recursion stores the nested list as an ArgumentValue[] value, so arrays
					// of arrays keep their structure.
					value = CreateArgumentValues(builder, listArguments);
				}
				else if (value != null && !value.GetType().IsPrimitive && !(value is string))
				{
					// The message format comes from the string table; the value is still stored
					// unchanged below.
					UnityEngine.Debug.Log(string.Format(StringTable.GetString623(), arg.Type, value, value.GetType()));
				}

				argType = builder.NormalizeTypeReference(argType);
				list.Add(new ArgumentValue(builder.GetSymbol(argType), value));
			}
			return list.ToArray();
		}

		/// <summary>
		/// An attribute with no constructor arguments gets the shared empty array, so GetArguments
		/// never returns null for these models.
		/// </summary>
		internal CustomAttributeModel(MetadataCacheBuilder builder, Mono.Cecil.CustomAttribute attribute)
		{
			var attributeType = builder.NormalizeTypeReference(attribute.AttributeType);
			this._AttributeType = builder.GetSymbol(attributeType);

			if (attribute.HasConstructorArguments)
			{
				this._ConstructorArguments = CreateArgumentValues(builder, attribute.ConstructorArguments);
			}
			else
			{
				this._ConstructorArguments = Array.Empty<ArgumentValue>();
			}
		}

		/// <summary>
		/// A null argument list and an empty one are treated alike and both give the shared empty
		/// array.
		/// </summary>
		internal CustomAttributeModel(MetadataCacheBuilder builder, Mono.Cecil.TypeReference type, System.Collections.Generic.IList<Mono.Cecil.CustomAttributeArgument> constructorArguments)
		{
			type = builder.NormalizeTypeReference(type);
			this._AttributeType = builder.GetSymbol(type);

			if (constructorArguments != null && constructorArguments.Count != 0)
			{
				this._ConstructorArguments = CreateArgumentValues(builder, constructorArguments);
			}
			else
			{
				this._ConstructorArguments = Array.Empty<ArgumentValue>();
			}
		}
	}
}
