/*
 * Decides, for one reflected field, which types it accepts and which extended component class to
 * create for a given target type. GetBinding is the entry point and caches one binding per
 * FieldInfo in a static dictionary, plus a single shared binding for a null field. The constructor
 * reads ExtendedTypesAttribute into component/target pairs, and resolves FieldAttributeBase to a
 * TypeMatcher class. IsSupported and IsTypeAllowed combine the TypeRestriction with that matcher,
 * while FindComponentType and TryAddNodeComponent search the pairs.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Controls;
using LogicToolkit;
using PropertyDrawers;

namespace Reflection
{
	internal class FieldBinding : ITypeFilter
	{
		/// <summary>
		/// One TypeMatcher instance per matcher class, shared by every binding whose field
		/// attribute resolves to that class.
		/// </summary>
		static Dictionary<Type, TypeMatcher> s_Inspectors = new Dictionary<Type, TypeMatcher>();
		static Dictionary<FieldInfo, FieldBinding> s_InspectorFields = new Dictionary<FieldInfo, FieldBinding>();
		readonly List<ComponentMapping> _extendedComponentTypePairs = new List<ComponentMapping>();
		readonly TypeRestriction _restriction;
		readonly TypeMatcher _typeMatcher;
		/// <summary>
		/// Created on first request for a null field; with a null FieldInfo the attribute reads
		/// yield null, so it has no pairs and no matcher.
		/// </summary>
		static FieldBinding s_EmptyInspectorField = null;
		private FieldBinding(FieldInfo fieldInfo)
		{
			_restriction = TypeRestriction.GetFor(fieldInfo);
			var extendedTypes = fieldInfo?.GetCustomAttribute<Internal.ExtendedTypesAttribute>()?.ExtendedTypes;
			if (extendedTypes != null)
			{
				foreach (var extendedType in extendedTypes)
				{
					// Listed types that are not ExtendedComponent, or that carry no
					// Internal.TargetTypeAttribute target, are skipped silently.
					if(!typeof(ExtendedComponent).IsAssignableFrom(extendedType))
					{
						continue;
					}
					var targetType = extendedType.GetCustomAttribute<Internal.TargetTypeAttribute>()?.TargetType;
					if(targetType == null)
					{
						continue;
					}
					_extendedComponentTypePairs.Add(new ComponentMapping()
					{
						ComponentType = extendedType,
						TargetType = targetType
					});
				}
			}

			var inspectorAttribute = fieldInfo?.GetCustomAttribute<Internal.FieldAttributeBase>();
			if (inspectorAttribute != null)
			{
				// Maps the attribute's runtime type to a matcher class; if none is found,
				// _typeMatcher stays null and only the restriction is checked.
				var inspectorType = TypeAttributeCache<TargetTypeAttribute, TypeMatcher>.GetAttributedType(inspectorAttribute.GetType());
				if (inspectorType != null)
				{
					if (!s_Inspectors.TryGetValue(inspectorType, out _typeMatcher))
					{
						_typeMatcher = Activator.CreateInstance(inspectorType) as TypeMatcher;
						s_Inspectors.Add(inspectorType, _typeMatcher);
					}
				}
				
			}
		}

		public bool IsSupported(Type otherType)
		{
			if (!_restriction.IsSupported(otherType))
			{
				return false;
			}

			if (_typeMatcher != null && !_typeMatcher.MatchesType(otherType))
			{
				return false;
			}

			return true;
		}

		public bool IsTypeAllowed(Type otherType, bool isExecution)
		{
			if (!_restriction.IsSupported(otherType))
			{
				return false;
			}

			// With a ComputeTypeChecker, once the restriction passes, the answer is just
			// isExecution; MatchesType is never called.
			if (_typeMatcher is ComputeTypeChecker)
			{
				return isExecution;
			}
	
			if (_typeMatcher != null && !_typeMatcher.MatchesType(otherType))
			{
				return false;
			}

			return true;
		}

		public bool HasComponentType(Type componentType)
		{
			foreach (var pair in _extendedComponentTypePairs)
			{
				if (pair.ComponentType == componentType)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Pairs are scanned in attribute order and the first whose TargetType accepts targetType
		/// wins, so if a base target is listed before a derived one, the base's component is
		/// returned. Null when nothing matches.
		/// </summary>
		public Type FindComponentType(Type targetType)
		{
			foreach (var pair in _extendedComponentTypePairs)
			{
				if (pair.TargetType.IsAssignableFrom(targetType))
				{
					return pair.ComponentType;
				}
			}

			return null;
		}

		public bool TryAddNodeComponent(Type targetType, ComponentItem item)
		{
			Type extendedType = FindComponentType(targetType);
			if (extendedType == null)
			{
				return false;
			}

			// Each call builds a new instance with the parameterless constructor.
			NodeComponent component = Activator.CreateInstance(extendedType) as NodeComponent;
			item.Component = component;
			return true;
		}

		public static FieldBinding GetBinding(FieldInfo fieldInfo)
		{
			if (fieldInfo == null)
			{
				if (s_EmptyInspectorField == null)
				{
					s_EmptyInspectorField = new FieldBinding(null);
				}
				return s_EmptyInspectorField;
			}
			FieldBinding inspectorField;
			if (!s_InspectorFields.TryGetValue(fieldInfo, out inspectorField))
			{
				inspectorField = new FieldBinding(fieldInfo);
				s_InspectorFields.Add(fieldInfo, inspectorField);
			}
			return inspectorField;
		}

		public class ComponentMapping
		{
			public Type ComponentType;
			public Type TargetType;
		}
	}
}
