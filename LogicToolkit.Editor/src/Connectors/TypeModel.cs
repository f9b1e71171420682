/*
 * Holds serialized metadata about a type as flags and arrays, and answers ReflectedType queries
 * from them rather than from a live System.Type. Flag queries read attributeFlags and the bool
 * fields, and member and relationship queries return the stored arrays. Kind checks such as
 * IsArray or IsPointer default to false for subclasses to override. The assembly-qualified name is
 * built once from the full name or label plus the assembly's full name, and SystemType resolves a
 * runtime type from that string on demand.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Localization;
using LogicToolkit.Editors;
using Metadata;
using Reflection;

namespace Connectors
{
    [Serializable]
    abstract partial class TypeModel : ReflectedType
    {
        [UnityEngine.SerializeReference] internal AssemblyInfo _Assembly;
        internal TypeAttributes attributeFlags;
        /// <summary>
        /// Returned as-is by GetHashCode. Nothing here computes it from the name, so whoever fills
        /// the model must set it.
        /// </summary>
        internal int hashCodeValue;
        /// <summary>
        /// Drives IsNested, which ReferencedType uses to take the namespace and full-name prefix
        /// from the declaring type.
        /// </summary>
        internal bool nestedFlag;
        internal bool valueTypeFlag;

        /// <summary>
        /// SerializeReference lets these fields hold ReflectedType subclasses such as
        /// PointerTypeModel or ReferencedType, which plain Unity field serialization would not
        /// keep.
        /// </summary>
        [UnityEngine.SerializeReference] internal ReflectedType _BaseType;
        [UnityEngine.SerializeReference] internal ReflectedType _DeclaringType;
        [UnityEngine.SerializeReference] internal ReflectedType[] _Interfaces;
        [UnityEngine.SerializeReference] internal ReflectedType[] _NestedTypes;
        [UnityEngine.SerializeReference] internal ReflectedType[] _GenericArguments;

        [UnityEngine.SerializeReference] internal CustomAttributeRecord[] _CustomAttributes;

        [UnityEngine.SerializeReference] internal ReflectedType[] _GenericParameterConstraints;

        [UnityEngine.SerializeReference] internal FieldRecord[] _Fields;
        [UnityEngine.SerializeReference] internal PropertyDescriptor[] _Properties;
        [UnityEngine.SerializeReference] internal MemberRecord[] _Constructors;
        [UnityEngine.SerializeReference] internal PropertyAccessor[] _Methods;
        [UnityEngine.SerializeReference] internal EventRecord[] _Events;

        System.Type _Type;
        string _assemblyQualifiedNameValue;
        internal bool genericTypeParamFlag;
        internal bool genericMethodParamFlag;
        internal int genericParamPosition;
        internal GenericParameterAttributes genericParamAttributes;

        /// <summary>
        /// Resolves through System.Type.GetType, which returns null when the type cannot be found.
        /// A null result leaves _Type null, so a failed lookup is tried again on the next call.
        /// </summary>
        public override System.Type SystemType() => _Type ??= System.Type.GetType(AssemblyQualifiedName());

        public override AssemblyInfo Assembly() => _Assembly;

        public override TypeAttributes Attributes() => attributeFlags;

        /// <summary>
        /// These defaults describe a plain non-generic type. Subclasses such as EnumTypeReference
        /// override them from their own flags.
        /// </summary>
        public override bool IsTypeDefinition() => false;

        public override bool IsGenericTypeDefinition() => false;

        public override bool IsGenericType() => false;

        public override bool ContainsGenericParameters() => false;

        public override bool IsConstructedGenericType() => false;

        public override bool IsNested() => nestedFlag;

        public override bool IsEnum() => false;

        public override bool IsValueType() => valueTypeFlag;

        public override bool IsByReference() => false;

        public override bool IsPrimitive() => false;

        public override ReflectedType BaseType() => _BaseType;

        public override ReflectedType DeclaringType() => _DeclaringType;

        public override string AssemblyQualifiedName()
        {
                switch (_assemblyQualifiedNameState)
                {
                    case CacheState.Unset:
                        // Built as full name, a separator from the string table, then the assembly's
                        // full name. Element types provide their name through INameProvider.Label,
                        // because their FullName can be null.
                        using (StringBuilderPool.Get(out var sb))
                        {
                            if (this is INameProvider nameProvider)
                            {
                                sb.Append(nameProvider.Label());
                            }
                            else
                            {
                                sb.Append(FullName());
                            }

                            sb.Append(StringTable.GetString11());
                            // Assembly() must be non-null here, or building the name throws.
                            sb.Append(Assembly().GetFullName());
                            _assemblyQualifiedNameValue = sb.ToString();
                            // Only the Unset case writes. Later calls return the cached string, so
                            // the full name and assembly must be final before the first call.
                            _assemblyQualifiedNameState = CacheState.Setted;
                        }

                        break;
                    case CacheState.Null:
                        _assemblyQualifiedNameValue = null;
                        break;
                }

                return _assemblyQualifiedNameValue;
        }

        /// <summary>
        /// Each check masks out the visibility bits and compares them with one exact value, so at
        /// most one of these is true.
        /// </summary>
        public override bool IsNotPublic() => attributeFlags.HasMaskedAttributes(TypeAttributes.VisibilityMask, TypeAttributes.NotPublic);
        public override bool IsPublic() => attributeFlags.HasMaskedAttributes(TypeAttributes.VisibilityMask, TypeAttributes.Public);
        public override bool IsNestedPublic() => attributeFlags.HasMaskedAttributes(TypeAttributes.VisibilityMask, TypeAttributes.NestedPublic);
        public override bool IsNestedPrivate() => attributeFlags.HasMaskedAttributes(TypeAttributes.VisibilityMask, TypeAttributes.NestedPrivate);
        public override bool IsNestedAssembly() => attributeFlags.HasMaskedAttributes(TypeAttributes.VisibilityMask, TypeAttributes.NestedAssembly);
        public override bool IsNestedFamily() => attributeFlags.HasMaskedAttributes(TypeAttributes.VisibilityMask, TypeAttributes.NestedFamily);
        public override bool IsNestedFamilyOrAssembly() => attributeFlags.HasMaskedAttributes(TypeAttributes.VisibilityMask, TypeAttributes.NestedFamORAssem);
        public override bool IsNestedFamilyAndAssembly() => attributeFlags.HasMaskedAttributes(TypeAttributes.VisibilityMask, TypeAttributes.NestedFamANDAssem);

        /// <summary>
        /// A type counts as a class only when the Interface bit is clear and IsValueType is false.
        /// </summary>
        public override bool IsClass() => ((attributeFlags & TypeAttributes.Interface) == 0) && IsValueType() == false;

        /// <summary>
        /// HasAttributes needs every bit of the flag set. A static class carries both Abstract and
        /// Sealed, so IsAbstract and IsSealed are both true for it.
        /// </summary>
        public override bool IsAbstract() => attributeFlags.HasAttributes(TypeAttributes.Abstract);

        public override bool IsSealed() => attributeFlags.HasAttributes(TypeAttributes.Sealed);

        public override bool IsInterface() => attributeFlags.HasAttributes(TypeAttributes.Interface);

        public override bool IsSerializable() => attributeFlags.HasAttributes(TypeAttributes.Serializable);

        public override bool IsArray() => false;

        /// <summary>
        /// IsArray is false at this level, so Rank always throws here with a message from the
        /// string table.
        /// </summary>
        public override int Rank() => throw new ArgumentException(StringTable.GetString731());

        public override bool IsPointer() => false;

        public override bool IsGenericTypeParameter() => genericTypeParamFlag;

        public override bool IsGenericMethodParameter() => genericMethodParamFlag;

        public override int GenericParameterPosition()
        {
                // Both generic-parameter getters throw unless IsGenericParameter() is true, so check
                // it before reading them.
                if (!IsGenericParameter())
                {
                    throw new InvalidOperationException(StringTable.GetString732());
                }

                return genericParamPosition;
        }

        public override GenericParameterAttributes GenericParameterFlags()
        {
                // Same guard as GenericParameterPosition. The stored attributes are returned
                // exactly as the builder set them.
                if (!IsGenericParameter())
                {
                    throw new InvalidOperationException(StringTable.GetString732());
                }

                return genericParamAttributes;
        }

        CacheState _assemblyQualifiedNameState = CacheState.Unset;

        /// <summary>
        /// Being internal on an abstract class, this constructor can only be used by subclasses in
        /// the same assembly; fields are filled after construction.
        /// </summary>
        internal TypeModel()
        {
        }

        /// <summary>
        /// Returns null because this base models no enum, element or generic definition.
        /// EnumTypeReference and ElementTypeBase override the matching members.
        /// </summary>
        public override ReflectedType EnumUnderlyingType()
        {
            return null;
        }

        public override ReflectedType ElementType()
        {
            return null;
        }

        /// <summary>
        /// Returns the stored array directly, so a list that was never filled comes back null
        /// rather than empty. ElementTypeBase's member lists differ here and return empty arrays.
        /// </summary>
        public override IReadOnlyList<ReflectedType> GenericArguments()
        {
            return _GenericArguments;
        }

        public override ReflectedType GenericTypeDefinition()
        {
            return null;
        }

        /// <summary>
        /// Interfaces and NestedTypes return the arrays the builder filled, each as it was
        /// stored.
        /// </summary>
        public override IReadOnlyList<ReflectedType> Interfaces()
        {
            return _Interfaces;
        }

        public override IReadOnlyList<ReflectedType> NestedTypes()
        {
            return _NestedTypes;
        }

        public override IReadOnlyList<CustomAttributeRecord> GetCustomAttributes()
        {
            return _CustomAttributes;
        }

        public override IReadOnlyList<FieldRecord> GetFields()
        {
            return _Fields;
        }

        public override IReadOnlyList<PropertyDescriptor> GetProperties()
        {
            return _Properties;
        }

        public override IReadOnlyList<MemberRecord> GetConstructors()
        {
            return _Constructors;
        }

        public override IReadOnlyList<PropertyAccessor> GetMethods()
        {
            return _Methods;
        }

        public override IReadOnlyList<EventRecord> GetEvents()
        {
            return _Events;
        }

        public override IReadOnlyList<ReflectedType> Constraints()
        {
            return _GenericParameterConstraints;
        }

        public override bool Equals(System.Type other)
        {
            if (other == null)
                return false;

            // Equality with a runtime type is by full name alone, using ordinal string comparison.
            // The assembly is not compared.
            return FullName() == other.FullName;
        }

        public override int GetHashCode()
        {
            // Returns hashCodeValue as stored; it is not derived from the FullName that Equals
            // compares.
            return hashCodeValue;
        }
    }
}
