/*
 * Caches, per type, the instance fields declared directly on that type, public or not, that
 * SerializableTypes.IsSerializedField accepts. The first For call for a type builds and stores the
 * entry, and later calls return the same object. ShouldCache returns false for null, object,
 * MonoBehaviour and ScriptableObject.
 */
using System;
using System.Collections.Generic;
using Core;


namespace Internal
{
	internal sealed class FieldCache
	{
		private static Dictionary<Type, FieldCache> _CachedFields = new();

		public readonly List<System.Reflection.FieldInfo> Fields = new();

		public static FieldCache For(Type type)
		{
			if (!_CachedFields.TryGetValue(type, out var collection))
			{
				collection = new FieldCache(type);
				_CachedFields.Add(type, collection);
			}

			return collection;
		}

		private FieldCache(Type type)
		{
			// DeclaredOnly leaves out inherited fields, so base-type fields need their own For
			// call on the base type.
			var fields = type.GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic |
			                            System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly);
			foreach (var fieldInfo in fields)
			{
				if (SerializableTypes.IsSerializedField(fieldInfo))
					Fields.Add(fieldInfo);
			}
		}

		public static bool ShouldCache(Type type)
		{
			return type is not null &&
			       type != typeof(object) &&
			       type != typeof(UnityEngine.MonoBehaviour) &&
			       type != typeof(UnityEngine.ScriptableObject);
		}
	}
}
