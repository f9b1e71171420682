/*
 * Decides whether a type may use compute. A DontUseCompute attribute rejects it first;
 * EvaluateComponent subclasses or a CanUseCompute attribute accept it; otherwise the type
 * qualifies if an IOutputDataPort is reachable through its fields, collection element types or
 * base types. The results of that structural search are memoized per type in static collections
 * shared by all instances.
 */
using System;
using System.Collections.Generic;
using LogicToolkit;
using PropertyDrawers;

namespace Reflection
{
    class ComputeTypeChecker : TypeMatcher
    {
        static readonly Dictionary<Type, bool> cache = new Dictionary<Type, bool>();

        /// <summary>
        /// Fields already visited across all calls; each field is followed only the first time it
        /// is seen, which stops recursion through self-referencing types.
        /// </summary>
        static readonly HashSet<System.Reflection.FieldInfo> cachedFields = new HashSet<System.Reflection.FieldInfo>();

        static bool AssignableType(Type type)
        {
            if (type == null)
                return false;
            
            if (Core.SerializableTypes.ContainsGenericParameters(type))
                return false;
        
            if (cache.TryGetValue(type, out var result))
                return result;
        
            // 如果是 IOutputDataPort 类型，直接返回 true
            if (typeof(IOutputDataPort).IsAssignableFrom(type))
            {
                cache[type] = true;
                return true;
            }
        
            // 如果是数组，则检查其元素类型
            if (Core.SerializableTypes.IsSupportedCollection(type))
            {
                var elementType = TypeUtility.GetArrayOrListElementType(type);
                result = AssignableType(elementType);
            }
            else
            {
                // 遍历类的字段，查找匹配的字段
                var meta = Internal.FieldCache.For(type);
                foreach (var field in meta.Fields)
                {
                    if (cachedFields.Add(field))
                    {
                        if (AssignableType(field.FieldType))
                        {
                            cache[type] = true;
                            return true;
                        }
                    }
                }

                var baseType = type.BaseType;
                result = baseType != null && AssignableType(baseType);
            }
    
            // 缓存查询结果
            if (result || !cache.ContainsKey(type))
            {
                cache[type] = result;
            }
            return result;
        }
        
        public override bool MatchesType(Type type)
        {
            if (type.IsDefined(typeof(DontUseComputeAttribute), true))
                return false;
            if (typeof(EvaluateComponent).IsAssignableFrom(type) 
                || type.IsDefined(typeof(CanUseComputeAttribute), true))
                return true;

            return AssignableType(type);
        }
    }
}
