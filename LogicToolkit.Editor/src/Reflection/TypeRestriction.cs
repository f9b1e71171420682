/*
 * Decides whether a type passes the AllowedTypes and DisallowedTypes attributes of a member, and
 * builds and caches one filter per member. IsSupported checks the disallow list first, so a type
 * matching both lists is rejected. With no allow list, any type that is not disallowed passes.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using ComponentTypes;
using Controls;
using LogicToolkit;

namespace Reflection
{
    internal class TypeRestriction : ITypeFilter
    {
        readonly Type[] allowedTypes;
        readonly Type[] disallowedTypes;

        TypeRestriction(Type[] selectorTypes, Type[] selectorDisallowTypes)
        {
            allowedTypes = selectorTypes;
            disallowedTypes = selectorDisallowTypes;
        }

        public bool IsSupported(Type type)
        {
            if (disallowedTypes != null)
            {
                foreach (var item in disallowedTypes)
                {
                    if (item == null) continue;
                    // Assignability means derived types and implementers match too, so disallowing
                    // a base type rejects all of its subclasses.
                    if (item.IsAssignableFrom(type)) return false;
                }
            }

            // An allow list that is empty or holds only nulls rejects every type, because the loop
            // below never returns true.
            if (allowedTypes == null) return true;

            foreach (var item in allowedTypes)
            {
                if (item == null) continue;
                if (item.IsAssignableFrom(type)) return true;
            }

            return false;
        }

        static Dictionary<MemberInfo, TypeRestriction> typeCheckerTable = new();
        static TypeRestriction defaultTypeChecker = new(null, null);

        public static TypeRestriction GetFor(MemberInfo memberInfo)
        {
            // A null member gets the shared filter with no lists, which accepts every type.
            if (memberInfo == null) return defaultTypeChecker;

            if (!typeCheckerTable.TryGetValue(memberInfo, out var allowedType))
            {
                allowedType = new TypeRestriction(
                    Core.AttributeCache.GetAttribute<AllowedTypesAttribute>(memberInfo)?.Types,
                    Core.AttributeCache.GetAttribute<DisallowedTypesAttribute>(memberInfo)?.Types);
                typeCheckerTable.Add(memberInfo, allowedType);
            }

            return allowedType;
        }
    }
}
