/*
 * Builds an editor-side lookup from inspected types to the types whose custom attributes name
 * them, plus reflection helpers that find methods matching a delegate's signature.
 * TypeAttributeCache fills its dictionary once, in its static constructor, by scanning every type
 * derived from TBase for TAttribute and registering each attribute's InspectedType, and with
 * UseForChildren also that type's derived types. GetAttributedType then only reads this map,
 * trying the exact type and then its generic definition. MethodLookup caches the parameter types
 * of each delegate's Invoke and uses them as the exact signature for Type.GetMethod.
 */
using LogicToolkit;
using LogicToolkit.Editors;
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEditor;

namespace Controls
{
    /// <summary>
    /// Caches custom attribute-inspected-type relations for faster repetitive queries. Supports inheritance.
    /// </summary>
    internal static class TypeAttributeCache<TAttribute, TBase>
        where TAttribute : CustomAttribute
    {
        private struct AttributeRegistration
        {
            public Type AttributedType;
            public Type InspectedType;
        }

        static TypeAttributeCache()
        {
            ConstructDataTypes();
        }

        private static Dictionary<Type, AttributeRegistration> dataTypesDictionary;

        /// <summary>
        /// Binds inspected type declared in the custom attribute to the type of the declaration.
        /// </summary>
        private static void ConstructDataTypes()
        {
            dataTypesDictionary = new Dictionary<Type, AttributeRegistration>();
            var cachedTypes = TypeCache.GetTypesDerivedFrom<TBase>();

            foreach (var type in cachedTypes)
            {
                var typeAttributes = type.GetCustomAttributes<TAttribute>(true);

                foreach (TAttribute attribute in typeAttributes)
                {
                    // A direct registration always overwrites, so an entry placed earlier for this
                    // type, even one reached through a child scan, is replaced.
                    dataTypesDictionary[attribute.InspectedType] = new AttributeRegistration()
                    {
                        AttributedType = type,
                        InspectedType = attribute.InspectedType
                    };

                    if (!attribute.UseForChildren)
                    {
                        continue;
                    }

                    // With UseForChildren, every type derived from InspectedType is bound to the
                    // same declaring type.
                    var types = TypeCache.GetTypesDerivedFrom(attribute.InspectedType);
                    foreach (var t in types)
                    {
                        // A child keeps its existing entry when TypeUtility.IsImplementedTo holds
                        // between this attribute's InspectedType and the one already stored for
                        // it; otherwise it is overwritten below.
                        if (dataTypesDictionary.ContainsKey(t) &&
                            TypeUtility.IsImplementedTo(attribute.InspectedType, dataTypesDictionary[t].InspectedType))
                        {
                            continue;
                        }

                        dataTypesDictionary[t] = new AttributeRegistration()
                        {
                            AttributedType = type,
                            InspectedType = attribute.InspectedType
                        };
                    }
                }
            }
        }

        public static Type GetAttributedType(Type type)
        {
            if (type == null)
            {
                return null;
            }

            // An exact match wins over the generic-definition fallback.
            if (dataTypesDictionary.TryGetValue(type, out AttributeRegistration info))
            {
                if (info.AttributedType != null)
                {
                    return info.AttributedType;
                }
            }

            // A closed generic such as List<int> that has no entry of its own falls back to the
            // entry for List<>.
            if (type.IsGenericType)
            {
                if (dataTypesDictionary.TryGetValue(type.GetGenericTypeDefinition(), out info))
                {
                    if (info.AttributedType != null)
                    {
                        return info.AttributedType;
                    }
                }
            }

            return null;
        }
    }

    /// <summary>
    /// Provides a collection of methods for Reflection.
    /// </summary>
    internal static class MethodLookup
    {
        private static Dictionary<Type, Type[]> methodTypes = new Dictionary<Type, Type[]>();

        private static Type[] GetFunctionArgumentTypes(Type type)
        {
            var method = type.GetMethod("Invoke", BindingFlags.Public | BindingFlags.Instance);
            Type[] types = null;

            // The parameter array is cached per delegate type, so each delegate type is inspected
            // only once.
            if (!methodTypes.TryGetValue(type, out types))
            {
                List<Type> argTypes = new List<Type>();
                var argInfo = method.GetParameters();
                for (int i = 0; i < argInfo.Length; i++)
                {
                    var arg = argInfo[i];
                    argTypes.Add(arg.ParameterType);
                }
                types = argTypes.ToArray();
                methodTypes.Add(type, types);
            }
            return types;
        }

        public static System.Reflection.MethodInfo FindMethod(System.Type delegateType, System.Type head, string name, System.Reflection.BindingFlags flag)
        {
            // The parameter types must match exactly; the return type is not compared. For
            // Func<int, string>, Invoke takes (int), so this finds a method named name with one
            // int parameter.
            return head.GetMethod(name, flag, null, GetFunctionArgumentTypes(delegateType), null);
        }

        public static System.Reflection.MethodInfo FindMethodFor<T>(System.Type head, string name, System.Reflection.BindingFlags flag)
        {
            var type = typeof(T);

            return FindMethod(type, head, name, flag);
        }

        public static T CreateDelegate<T>(System.Type head, string name, System.Reflection.BindingFlags flag)
            where T : System.Delegate
        {
            var type = typeof(T);

            var info = FindMethod(type, head, name, flag);

            if (info == null)
            {
                return null;
            }

            // The delegate is bound with no target object, which fits static methods.
            return Delegate.CreateDelegate(type, info) as T;
        }
    }
}
