/*
 * Decides whether types and fields would be serialized under Unity's rules, using fixed sets of
 * primitive, Unity value and Unity built-in types filled once in the static constructor.
 * IsSerializedField filters a field by attributes and visibility, then falls through to
 * IsSerializableType. That accepts a single element type, or a one-dimensional array or List<> of
 * one. Element checks try primitives, enums, UnityEngine.Object subclasses and built-in types, and
 * then IsCustomSerializableType. FindManagedReferenceId searches the loaded MonoBehaviour and
 * ScriptableObject instances for a managed reference id.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using EncodedStrings;
using UnityEngine;
using UnityEngine.Serialization;
using LogicToolkit;
using Object = UnityEngine.Object;

namespace Core
{
	[IgnoreGenerator]
	internal static class SerializableTypes
	{
		private static readonly HashSet<Type> primitiveTypes;
		private static readonly HashSet<Type> unityValueTypes;
		private static readonly List<Type> unityBuiltinTypes;
		private static readonly Type exposedReferenceType;

		static SerializableTypes()
		{
            primitiveTypes = new()
            {
                typeof(sbyte), typeof(byte),
                typeof(char),
                typeof(short), typeof(ushort),
                typeof(int), typeof(uint),
                typeof(long), typeof(ulong),
                typeof(float), typeof(double),
                typeof(bool),
                typeof(string)
            };

            unityValueTypes = new()
            {
                typeof(Vector2), typeof(Vector3), typeof(Vector4),
                typeof(Rect),
                typeof(Quaternion), typeof(Matrix4x4),
                typeof(Color), typeof(Color32),
                typeof(LayerMask),
                typeof(Bounds),
                typeof(RectInt), typeof(BoundsInt),
                typeof(Vector2Int), typeof(Vector3Int),
                typeof(Hash128),
                typeof(RenderingLayerMask)
            };

            // Color32 and Matrix4x4 also sit in unityValueTypes; IsBuiltinUnityType matches these
            // by assignability rather than by exact type.
            unityBuiltinTypes = new()
            {
                typeof(AnimationCurve), typeof(Color32), typeof(Gradient), typeof(GUIStyle), typeof(RectOffset),
                typeof(Matrix4x4), typeof(PropertyName)
            };

            // Stored as the open generic definition, so closed ExposedReference<T> types are
            // matched through GetGenericTypeDefinition.
            exposedReferenceType = typeof(ExposedReference<>);
        }

		private static bool IsPrimitiveType(Type type)
		{
			return primitiveTypes.Contains(type);
		}

		private static bool IsBuiltinUnityType(Type type)
		{
			for (var i = 0; i < unityBuiltinTypes.Count; i++)
			{
				var builtinType = unityBuiltinTypes[i];
				// IsAssignableFrom lets subclasses of a listed type, such as a class derived from
				// GUIStyle, count as built-in.
				if (builtinType.IsAssignableFrom(type)) return true;
			}

			return false;
		}

		private static bool IsExcludedType(Type type)
		{
			// A true result here makes IsCustomSerializableType reject the type. Enums and
			// collections are accepted earlier, by IsSerializableElementType and
			// IsSerializableCollection.
			if (type is null) return true;
			if (type.IsEnum) return true;
			if (type.ContainsGenericParameters) return true;
			if (type == typeof(object)) return true;
			if (type.FullName.StartsWith(StringTable.GetString63(), StringComparison.Ordinal)) return true;
			if (type.IsArray) return true;
			if (type == typeof(MonoBehaviour)) return true;
			if (type == typeof(ScriptableObject)) return true;
			return false;
		}

		private static bool IsUnityValueType(Type type)
		{
			return unityValueTypes.Contains(type);
		}

		private static bool IsCustomSerializableType(Type type)
		{
			if (exposedReferenceType is not null && type == exposedReferenceType) return true;

			if (IsExcludedType(type)) return false;
			if (type.IsGenericType)
			{
				if (exposedReferenceType is not null && type.GetGenericTypeDefinition() == exposedReferenceType) return true;
			}

			// Reflection on some types can throw; any exception counts as not serializable.
			try
			{
				if (IsUnityValueType(type)) return true;
				var serializable = type.IsSerializable && !type.IsDefined(typeof(CompilerGeneratedAttribute), false);
				// Value types need [Serializable]. Reference types also pass when they derive from
				// MonoBehaviour or ScriptableObject. A compiler-generated type never passes the
				// attribute test.
				if (type.IsValueType) return serializable;
				return serializable || type.IsSubclassOf(typeof(MonoBehaviour)) || type.IsSubclassOf(typeof(ScriptableObject));
			}
			catch (Exception)
			{
				return false;
			}
		}

		private static bool IsSerializableElementType(Type type)
		{
			return IsPrimitiveType(type) || type.IsEnum || typeof(Object).IsAssignableFrom(type) || IsBuiltinUnityType(type) ||
			       IsCustomSerializableType(type);
		}

		public static bool IsListType(Type type)
		{
			return TypeUtility.HasGenericType(type, typeof(List<>), true);
		}

		private static bool IsSerializableCollection(Type type)
		{
			// A multi-dimensional array, or a collection whose element type fails the element
			// checks, is rejected. An element that is itself an array fails because IsExcludedType
			// refuses arrays.
			return IsSupportedCollection(type) && IsSerializableElementType(TypeUtility.GetArrayOrListElementType(type));
		}

		public static bool ContainsGenericParameters(Type type)
		{
			return type.ContainsGenericParameters;
		}

		public static bool IsSupportedCollection(Type type)
		{
			if (!type.IsArray && !IsListType(type)) return false;
			if (type.IsArray && type.GetArrayRank() > 1) return false;
			return true;
		}

		internal static bool IsSerializableType(Type type)
		{
			return IsSerializableElementType(type) || IsSerializableCollection(type);
		}

		private static bool IsReferenceType(Type type)
		{
			return type.IsClass || type.IsInterface || type == typeof(object);
		}

		private static bool IsReferenceElementType(Type type)
		{
			// For an array or List<> the element type decides; otherwise the field type itself
			// does.
			if (IsSupportedCollection(type)) type = TypeUtility.GetArrayOrListElementType(type);
			return IsReferenceType(type);
		}

		public static bool IsSerializeReferenceField(FieldInfo field)
		{
			// [SerializeReference] counts only on class or interface types, or on collections of
			// them.
			if (field.IsDefined(typeof(SerializeReference))) return IsReferenceElementType(field.FieldType);
			return false;
		}

		public static bool IsSerializedField(FieldInfo field)
		{
			if (field is null) return false;
			// The order matters. Compiler-generated and [NonSerialized] fields are refused first,
			// and [SerializeReference] fields pass whatever their visibility. Only then is a
			// private field without [SerializeField] refused.
			if (field.IsDefined(typeof(CompilerGeneratedAttribute))) return false;
			if (field.IsNotSerialized) return false;
			if (IsSerializeReferenceField(field)) return true;
			if (!field.IsPublic && !field.IsDefined(typeof(SerializeField))) return false;
            var fieldType = field.FieldType;
            // Catches primitive types missing from primitiveTypes, such as IntPtr, before the
            // fuller check.
            if (fieldType.IsPrimitive) return true;
			return IsSerializableType(field.FieldType);
		}

		public static bool IsValidReferenceId(long id)
		{
			// FindManagedReferenceId returns -2 for a null value and -1 when nothing matches, so
			// neither counts as a found id.
			return id != -2L &&
			       id != -1L;
		}

		public static long FindManagedReferenceId(object value)
		{
			if (value is null) return -2L;
			// Searches every loaded MonoBehaviour, then every ScriptableObject, and returns the
			// first valid id. The cost grows with the number of loaded objects.
			var behaviours = Resources.FindObjectsOfTypeAll<MonoBehaviour>();
			foreach (var behaviour in behaviours)
			{
				var id = ManagedReferenceUtility.GetManagedReferenceIdForObject(behaviour, value);
				if (IsValidReferenceId(id)) return id;
			}

			var scriptableObjects = Resources.FindObjectsOfTypeAll<ScriptableObject>();
			foreach (var scriptableObject in scriptableObjects)
			{
				var id = ManagedReferenceUtility.GetManagedReferenceIdForObject(scriptableObject, value);
				if (IsValidReferenceId(id)) return id;
			}

			return -1L;
		}

		public static bool IsUnitySerializable(Type type)
		{
			// A narrower test than IsSerializableType: exact set membership only, with no
			// collections, no custom [Serializable] types and no subclass matches beyond
			// UnityEngine.Object.
			return type.IsPrimitive || type.IsEnum || typeof(Object).IsAssignableFrom(type) || primitiveTypes.Contains(type) ||
			       unityBuiltinTypes.Contains(type) || unityValueTypes.Contains(type);
		}
	}
}
