using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Localization;
using Mono.Cecil;
using Mono.Cecil.Rocks;

namespace Metadata
{
    /// <summary>
    /// Compares Cecil type references by structure, so separately created references to the same
    /// type are equal. The shared instance is created lazily and without locking.
    /// </summary>
    internal sealed class TypeReferenceComparer : EqualityComparer<TypeReference>
    {
        private static TypeReferenceComparer _instance;

        public static TypeReferenceComparer Instance()
        {
            return _instance ??= new TypeReferenceComparer();
        }

        public override bool Equals(TypeReference x, TypeReference y)
        {
            return AreEqual(x, y);
        }

        public override int GetHashCode(TypeReference obj)
        {
            return ComputeHash(obj);
        }

        public static bool AreEqual(TypeReference a, TypeReference b)
        {
            if (ReferenceEquals(a, b))
                return true;
            if (ReferenceEquals(a, null))
                return false;
            if (ReferenceEquals(b, null))
                return false;

            var metadataType = a.MetadataType;
            var metadataType2 = b.MetadataType;

            // Each compound kind is handled when either side has that kind; a kind mismatch is
            // unequal, and only matching kinds are cast.
            if (metadataType == MetadataType.GenericInstance || metadataType2 == MetadataType.GenericInstance)
            {
                if (metadataType != metadataType2)
                    return false;
                return AreGenericInstancesEqual((GenericInstanceType)a, (GenericInstanceType)b);
            }

            if (metadataType == MetadataType.Array || metadataType2 == MetadataType.Array)
            {
                if (metadataType != metadataType2)
                    return false;
                var array = (ArrayType)a;
                var array2 = (ArrayType)b;

                if (array.Rank != array2.Rank)
                    return false;

                return AreEqual(array.ElementType, array2.ElementType);
            }

            if (metadataType is MetadataType.Var or MetadataType.MVar || metadataType2 is MetadataType.Var or MetadataType.MVar)
            {
                if (metadataType != metadataType2)
                    return false;

                return AreGenericParametersEqual((GenericParameter)a, (GenericParameter)b);
            }

            if (metadataType == MetadataType.ByReference || metadataType2 == MetadataType.ByReference)
            {
                if (metadataType != metadataType2)
                    return false;
                return AreEqual(((ByReferenceType)a).ElementType, ((ByReferenceType)b).ElementType);
            }

            if (metadataType == MetadataType.Pointer || metadataType2 == MetadataType.Pointer)
            {
                if (metadataType != metadataType2)
                    return false;
                return AreEqual(((PointerType)a).ElementType, ((PointerType)b).ElementType);
            }

            if (metadataType == MetadataType.RequiredModifier || metadataType2 == MetadataType.RequiredModifier)
            {
                if (metadataType != metadataType2)
                    return false;
                var requiredModifierType = (RequiredModifierType)a;
                var requiredModifierType2 = (RequiredModifierType)b;
                return AreEqual(requiredModifierType.ModifierType, requiredModifierType2.ModifierType)
                       && AreEqual(requiredModifierType.ElementType, requiredModifierType2.ElementType);
            }

            if (metadataType == MetadataType.OptionalModifier || metadataType2 == MetadataType.OptionalModifier)
            {
                if (metadataType != metadataType2)
                    return false;
                var optionalModifierType = (OptionalModifierType)a;
                var optionalModifierType2 = (OptionalModifierType)b;
                return AreEqual(optionalModifierType.ModifierType, optionalModifierType2.ModifierType)
                       && AreEqual(optionalModifierType.ElementType, optionalModifierType2.ElementType);
            }

            if (metadataType == MetadataType.Pinned || metadataType2 == MetadataType.Pinned)
            {
                if (metadataType != metadataType2)
                    return false;
                return AreEqual(((PinnedType)a).ElementType, ((PinnedType)b).ElementType);
            }

            if (metadataType == MetadataType.Sentinel || metadataType2 == MetadataType.Sentinel)
            {
                if (metadataType != metadataType2)
                    return false;
                return AreEqual(((SentinelType)a).ElementType, ((SentinelType)b).ElementType);
            }

            // Plain types must match by name and namespace, then resolve to the same definition.
            // Resolving may load assemblies, and if both fail to resolve, both nulls compare as
            // equal.
            if (!a.Name.Equals(b.Name) || !a.Namespace.Equals(b.Namespace))
                return false;

            var r = a.Resolve();
            var r2 = b.Resolve();

            return r == r2;
        }

        private static bool AreGenericParametersEqual(GenericParameter a, GenericParameter b)
        {
            if (ReferenceEquals(a, b))
                return true;
            if (a.Position != b.Position)
                return false;
            if (a.Type != b.Type)
                return false;

            // Parameters at the same position and of the same kind are equal only if their owning
            // types or methods are equal.
            if (a.Owner is TypeReference owner && AreEqual(owner, b.Owner as TypeReference))
                return true;

            if (a.Owner is MethodReference owner2 && MethodReferenceComparer.AreEqual(owner2, b.Owner as MethodReference))
                return true;
            
            return false;
        }

        private static bool AreGenericInstancesEqual(GenericInstanceType a, GenericInstanceType b)
        {
            if (ReferenceEquals(a, b))
                return true;

            var arguments = a.GenericArguments.Count;

            if (arguments != b.GenericArguments.Count)
                return false;

            if (!AreEqual(a.ElementType, b.ElementType))
                return false;

            for (var i = 0; i < arguments; i++)
                if (!AreEqual(a.GenericArguments[i], b.GenericArguments[i]))
                    return false;

            return true;
        }

        #region GetHashCode

        /// <summary>
        /// Must stay consistent with AreEqual: every part compared there feeds the hash here. Each
        /// kind mixes in its own prime (37, 41, 43...) so, for example, a pointer and a by-ref type
        /// with the same element type hash differently. The arithmetic may overflow and wrap, which
        /// is harmless for a hash.
        /// </summary>
        public static int ComputeHash(TypeReference a)
        {
            var metadataType = a.MetadataType;
            switch (metadataType)
            {
                case MetadataType.GenericInstance:
                {
                    var genericInstanceType = (GenericInstanceType)a;
                    var num = ComputeHash(genericInstanceType.ElementType) * 486187739 + 31;

                    for (var i = 0; i < genericInstanceType.GenericArguments.Count; i++)
                        num = num * 486187739 + ComputeHash(genericInstanceType.GenericArguments[i]);

                    return num;
                }

                case MetadataType.Array:
                {
                    var casted = (ArrayType)a;

                    return ComputeHash(casted.ElementType) * 486187739 + casted.Rank.GetHashCode();
                }

                case MetadataType.Var:
                case MetadataType.MVar:
                {
                    var genericParameter = (GenericParameter)a;
                    var num2 = genericParameter.Position.GetHashCode() * 486187739 +
                               ((int)metadataType).GetHashCode();
                    if (genericParameter.Owner is TypeReference owner)
                        return num2 * 486187739 + ComputeHash(owner);

                    if (genericParameter.Owner is MethodReference owner2)
                        return num2 * 486187739 + MethodReferenceComparer.ComputeHash(owner2);

                    // A generic parameter whose owner is neither a type nor a method cannot be
                    // hashed.
                    throw new InvalidOperationException(StringTable.GetString311());
                }

                case MetadataType.ByReference:
                {
                    var casted = (ByReferenceType)a;
                    return ComputeHash(casted.ElementType) * 486187739 * 37;
                }

                case MetadataType.Pointer:
                {
                    var casted = (PointerType)a;
                    return ComputeHash(casted.ElementType) * 486187739 * 41;
                }

                case MetadataType.RequiredModifier:
                {
                    var casted = (RequiredModifierType)a;
                    var num3 = ComputeHash(casted.ElementType) * 43;
                    num3 = num3 * 486187739 + ComputeHash(casted.ModifierType);
                    return num3;
                }

                case MetadataType.OptionalModifier:
                {
                    var casted = (OptionalModifierType)a;
                    var num4 = ComputeHash(casted.ElementType) * 47;
                    num4 = num4 * 486187739 + ComputeHash(casted.ModifierType);
                    return num4;
                }

                case MetadataType.Pinned:
                {
                    var casted = (PinnedType)a;
                    return ComputeHash(casted.ElementType) * 486187739 * 53;
                }

                case MetadataType.Sentinel:
                {
                    var casted = (SentinelType)a;
                    return ComputeHash(casted.ElementType) * 486187739 * 59;
                }

                case MetadataType.FunctionPointer:
                    throw new NotImplementedException(StringTable.GetString312());
                default:
                    // Plain types hash by name only, which agrees with AreEqual since equal
                    // references share name and namespace.
                    return a.Namespace.GetHashCode()    * 486187739 +
                           a.FullName.GetHashCode();
            }
        }

        #endregion

        public TypeReferenceComparer()
        {
        }
    }
}
