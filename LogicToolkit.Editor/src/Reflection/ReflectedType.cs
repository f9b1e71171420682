/*
 * Defines an abstract description of a .NET type, with abstract queries for names, flags, base
 * type, generic data, members and attributes, and builds shared logic on top of them. The
 * derivation, interface and assignability checks walk the BaseType chain and the Interfaces lists,
 * and accept either another ReflectedType or a System.Type. Awaiter detection inspects members
 * once and caches the verdict and the result type on the instance. Equality between ReflectedType
 * objects is identity, while comparison with a System.Type goes through the abstract Equals(Type)
 * that subclasses supply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using LogicToolkit;
using UnityEngine;
using UnityEngine.Profiling;
using Object = System.Object;

namespace Reflection {
    using Metadata;
    using Connectors;
    using Localization;
    [System.Serializable]
    internal abstract class ReflectedType : MetadataHolder, IEquatable<ReflectedType>
    {
        /// <summary>
        /// The result type found by IsAwaiter. It stays null until IsAwaiter has run and returned
        /// true.
        /// </summary>
        [SerializeReference]
        internal ReflectedType _AwaiterResultType;
        /// <summary>
        /// Null means the awaiter check has not run yet; after that it holds the cached outcome.
        /// </summary>
        private bool? _IsAwaiter;
        [SerializeReference]
        internal ReflectedType _AwaiterType;
        public abstract Type SystemType();

        public abstract AssemblyInfo Assembly();

        public abstract TypeAttributes Attributes();

        public abstract bool IsValueType();

        public abstract bool IsByReference();

        public abstract bool IsPrimitive();

        public abstract bool IsTypeDefinition();

        public abstract bool IsGenericType();

        public abstract bool IsGenericTypeDefinition();

        public abstract bool IsClass();

        public abstract bool IsNested();

        public abstract bool IsEnum();

        public abstract string Name();

        public abstract string FullName();

        public abstract string AssemblyQualifiedName();

        public abstract string Namespace();

        public abstract ReflectedType BaseType();

        public abstract ReflectedType DeclaringType();

        public abstract bool IsNotPublic();

        public abstract bool IsPublic();

        public abstract bool IsConstructedGenericType();

        public abstract bool IsNestedPrivate();

        public abstract bool IsNestedAssembly();

        public abstract bool IsNestedFamily();

        public abstract bool IsNestedFamilyOrAssembly();

        public abstract bool IsNestedFamilyAndAssembly();

        public abstract bool IsNestedPublic();

        public abstract bool IsAbstract();

        public abstract bool IsSealed();

        public abstract bool IsInterface();

        public abstract bool IsSerializable();

        public abstract bool IsArray();

        public abstract int Rank();

        public abstract bool IsPointer();

        public abstract bool IsGenericTypeParameter();

        public abstract bool IsGenericMethodParameter();

        public abstract bool ContainsGenericParameters();

        public abstract int GenericParameterPosition();

        public abstract GenericParameterAttributes GenericParameterFlags();

        public abstract ReflectedType GenericTypeDefinition();
        public abstract ReflectedType EnumUnderlyingType();
        public abstract ReflectedType ElementType();

        public abstract IReadOnlyList<ReflectedType> GenericArguments();
        public abstract IReadOnlyList<ReflectedType> Interfaces();
        public abstract IReadOnlyList<ReflectedType> NestedTypes();
        public abstract IReadOnlyList<CustomAttributeRecord> GetCustomAttributes();
        public abstract IReadOnlyList<ReflectedType> Constraints();
        public abstract IReadOnlyList<FieldRecord> GetFields();
        public abstract IReadOnlyList<PropertyDescriptor> GetProperties();
        public abstract IReadOnlyList<MemberRecord> GetConstructors();
        public abstract IReadOnlyList<PropertyAccessor> GetMethods();
        public abstract IReadOnlyList<EventRecord> GetEvents();

        public abstract bool Equals(Type other);

        /// <summary>
        /// True for both a type's generic parameter and a method's generic parameter.
        /// </summary>
        public bool IsGenericParameter() => IsGenericTypeParameter() || IsGenericMethodParameter();

        public bool IsSerializableVariable() => (Attributes() & TypeAttributes.Serializable) != 0;

        /// <summary>
        /// Strips the namespace and its dot. FullName A.B.C with Namespace A.B gives Substring(4),
        /// which is C. A null or empty namespace returns FullName unchanged.
        /// </summary>
        public string GetRelativeName() {
            if (string.IsNullOrEmpty(Namespace())) {
                return FullName();
            }

            return FullName().Substring(Namespace().Length + 1);
        }

        public ReflectedType GetAwaiterResultType() => _AwaiterResultType;

        /// <summary>
        /// The check runs once per instance. Later calls return the cached flag, and
        /// GetAwaiterResultType returns the stored type.
        /// </summary>
        internal bool IsAwaiter() {
            if (!_IsAwaiter.HasValue) {
                _IsAwaiter = TryGetAwaiterResultType(this, out var typeReference);
                _AwaiterResultType = typeReference;
            }

            return _IsAwaiter.Value;
        }

        public ReflectedType GetAwaiterType() => _AwaiterType;

        public bool HasAwaiterType() => GetAwaiterType() != null;

        private static bool TryGetAwaiterResultType(ReflectedType a, out ReflectedType b) {
            // A type whose base type is an awaiter takes the base's result type. The base's own
            // check is cached in turn.
            if (a.BaseType() != null && a.BaseType().IsAwaiter()) {
                // Reads the base type's cached result type.
                b = a.BaseType().GetAwaiterResultType();
                return true;
            }

            // The first property named by StringTable.GetString733 must exist, and its type's full
            // name must equal that of System.Boolean.
            var isCompleted = a.GetProperties().Where(d => d.GetName() == StringTable.GetString733()).FirstOrDefault();

            if (isCompleted == null || isCompleted.GetPropertyType().FullName() != typeof(bool).FullName) {
                b = null;
                return false;
            }

            // Requires a method named by StringTable.GetString734 that takes exactly one parameter
            // whose system type is exactly Action.
            var isAwaiter = a.GetMethods().Any(d => { return d.GetName() == StringTable.GetString734() && d.GetParameters().Count == 1 && d.GetParameters()[0].ParameterType.SystemType() == typeof(Action); });

            if (!isAwaiter) {
                b = null;
                return false;
            }

            // The first parameterless method named by StringTable.GetString735 supplies the result
            // type through its return parameter.
            var methodinfo = a.GetMethods()
                .Where(d => d.GetName() == StringTable.GetString735() && d.GetParameters().Count == 0)
                .FirstOrDefault();

            if (methodinfo == null) {
                b = null;
                return false;
            }

            var returnParameter = methodinfo.GetReturnParameter();
            b = returnParameter.ParameterType;
            return true;
        }

        /// <summary>
        /// Matches attributes by full name only, so types with the same full name from different
        /// assemblies match. When inherit is true the search walks the base type chain, and the
        /// first match wins.
        /// </summary>
        public virtual CustomAttributeRecord GetCustomAttribute(Type attributeType, bool inherit) {
            var name = attributeType.FullName;

            foreach (var attribute in GetCustomAttributes()) {
                if (attribute.GetAttributeType().FullName() == name) {
                    return attribute;
                }
            }

            if (inherit) {
                var baseT = BaseType();

                if (baseT != null) {
                    // The search continues through the base type's GetCustomAttribute, so an
                    // override there takes part.
                    return baseT.GetCustomAttribute(attributeType, inherit);
                }
            }

            return null;
        }

        public virtual bool HasCustomAttribute(Type attributeType, bool inherit) {
            return GetCustomAttribute(attributeType, inherit) != null;
        }

        /// <summary>
        /// Derivation is strict: a type is not derived from itself, so the first check returns
        /// false before the walk. For example, if B derives from A, B.IsDerivedFrom(typeof(A))
        /// skips B and matches at A.
        /// </summary>
        public virtual bool IsDerivedFrom(Type a) {
            var typeReference = this;
            if (typeReference.Equals(a)) {
                return false;
            }

            while (typeReference != null) {
                if (typeReference.Equals(a)) {
                    return true;
                }

                typeReference = typeReference.BaseType();
            }

            return false;
        }

        public bool IsDerivedFrom(ReflectedType a) {
            var base_Type = this;
            // Here == ends in Equals(ReflectedType), which compares references. A match therefore
            // needs the very same object to appear in the base chain.
            if (base_Type == a) {
                return false;
            }

            while (base_Type != null) {
                if (base_Type == a) {
                    return true;
                }

                base_Type = base_Type.BaseType();
            }

            return false;
        }

        /// <summary>
        /// Searches interfaces recursively, including those declared on every base type.
        /// </summary>
        internal bool ImplementsInterface(ReflectedType a) {
            for (var @base = this; @base != null; @base = @base.BaseType()) {
                var interfaces = @base.Interfaces();

                if (interfaces != null) {
                    for (var i = 0; i < interfaces.Count; i++) {
                        // The recursive call covers interfaces that extend other interfaces. Null
                        // entries and a null Interfaces list are skipped.
                        if (interfaces[i] == a || interfaces[i] != null && interfaces[i].ImplementsInterface(a)) {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        internal bool ImplementsInterface(Type a) {
            for (var @base = this; @base != null; @base = @base.BaseType()) {
                var interfaces = @base.Interfaces();

                if (interfaces != null) {
                    for (var i = 0; i < interfaces.Count; i++) {
                        // IsSameType handles nulls, so a null entry never matches a non-null Type.
                        if (IsSameType(interfaces[i], a) || (interfaces[i] != null && interfaces[i].ImplementsInterface(a))) {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Checks in order: equality, inheritance, implemented interfaces, then the constraints
        /// of open generic parameters. An open parameter with no constraints accepts any non-null
        /// type.
        /// </summary>
        public bool IsAssignableFrom(ReflectedType a) {
            if (a == null) {
                return false;
            }

            if (Equals(a)) {
                return true;
            }

            // Equality was handled above, so the strict IsDerivedFrom is enough here.
            if (a.IsDerivedFrom(this)) {
                return true;
            }

            // Interfaces return here, so they never reach the constraint check below.
            if (IsInterface()) {
                return a.ImplementsInterface(this);
            }

            if (IsGenericParameter()) {
                // Every constraint must accept a. With no constraints the loop does nothing and
                // any non-null a is accepted. For example, if T is constrained to an interface I,
                // a passes when it implements I.
                var constraints = Constraints();

                for (var i = 0; i < constraints.Count; i++) {
                    if (!constraints[i].IsAssignableFrom(a)) {
                        return false;
                    }
                }

                return true;
            }

            return false;
        }

        public bool IsAssignableFrom(Type a) {
            if (a == null) {
                return false;
            }

            if (Equals(a)) {
                return true;
            }
             
            // Follows the same order as the ReflectedType overload, with the derivation and
            // interface tests on the System.Type delegated to TypeExtensions.
            if (TypeExtensions.IsDerivedFrom(a, this)) {
                return true;
            }

            if (IsInterface()) {
                return TypeExtensions.ImplementsInterface(a, this);
            }

            if (IsGenericParameter()) {
                var constraints = Constraints();

                for (var i = 0; i < constraints.Count; i++) {
                    if (!constraints[i].IsAssignableFrom(a)) {
                        return false;
                    }
                }

                return true;
            }

            return false;
        }

        public override int GetHashCode() {
            return base.GetHashCode();
        }

        public override bool Equals(object other) {
            // A System.Type argument goes to the abstract Equals(Type), a ReflectedType to the
            // identity check, and any other object returns false.
            if (other is Type typeReference) {
                return Equals(typeReference);
            }

            if (other is ReflectedType _t) {
                return Equals(_t);
            }

            return false;
        }

        public bool Equals(ReflectedType other) {
            return (object)this == (object)other;
        }

        public SerializableType ToSerializableType() {
            // A null namespace is stored as an empty string, and the name is the
            // namespace-relative one from GetRelativeName.
            return new SerializableType(Assembly().GetName(), Namespace() ?? string.Empty, GetRelativeName());
        }

        public static bool IsSameType(ReflectedType instance, Type other) {
            // Both null counts as the same type and exactly one null does not; otherwise the
            // subclass's Equals(Type) decides.
            if ((object)instance == null && (object)other == null) {
                return true;
            }

            if ((object)instance == null || (object)other == null) {
                return false;
            }

            return instance.Equals(other);
        }

        public static bool operator ==(ReflectedType a, ReflectedType b) {
            // The casts to object avoid calling this operator recursively. The final Equals is
            // reference identity as well.
            if ((object)a == (object)b) {
                return true;
            }

            if ((object)a == null || (object)b == null) {
                return false;
            }

            return a.Equals(b);
        }

        public static bool operator !=(ReflectedType a, ReflectedType b) {
            return !(a == b);
        }


        /// <summary>
        /// Compares a System.Type with a ReflectedType through the ReflectedType's Equals(Type),
        /// after the same null handling as IsSameType.
        /// </summary>
        public static bool operator ==(Type a, ReflectedType b) {
            if ((object)b == null && (object)a == null) {
                return true;
            }

            if ((object)b == null || (object)a == null) {
                return false;
            }

            return b.Equals(a);
        }

        public static bool operator !=(Type a, ReflectedType b) {
            return !(a == b);
        }
    }
}
