/*
 * Decides whether two Mono.Cecil type references name the same type, and hashes them to match so
 * they can key dictionaries and sets. Wrapper kinds (generic instances, arrays, generic
 * parameters, by-reference, pointer, modifiers, pinned and sentinel) only compare with the same
 * kind, and then recurse into their parts. Every other kind is matched by name and namespace, and
 * finally by the definitions Resolve returns. A generic parameter is tied to its owner, and a
 * method owner is compared through MethodReferenceComparer. The instance members delegate to the
 * static AreEqual and ComputeHash, which can also be called directly.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Localization;
using Mono.Cecil;
using Mono.Cecil.Rocks;

namespace Metadata
{
    internal sealed class TypeReferenceComparer : EqualityComparer<TypeReference>
    {
        private static TypeReferenceComparer _instance;

        /// <summary>
        /// Creates the shared instance on the first call; the public constructor still allows
        /// separate instances.
        /// </summary>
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
            // The same object, including both null, is equal; exactly one null is not.
            if (ReferenceEquals(a, b))
                return true;
            if (ReferenceEquals(a, null))
                return false;
            if (ReferenceEquals(b, null))
                return false;

            var aMetadataType = a.MetadataType;
            var bMetadataType = b.MetadataType;

            // Each block below applies when either side has that kind, so a mismatch is rejected
            // before any cast. For example, a generic instance against a plain type returns false
            // here. The casts then hold because both sides share the kind.
            if (aMetadataType == MetadataType.GenericInstance || bMetadataType == MetadataType.GenericInstance)
            {
                if (aMetadataType != bMetadataType)
                    return false;
                return AreGenericInstancesEqual((GenericInstanceType)a, (GenericInstanceType)b);
            }

            if (aMetadataType == MetadataType.Array || bMetadataType == MetadataType.Array)
            {
                if (aMetadataType != bMetadataType)
                    return false;
                var aArray = (ArrayType)a;
                var bArray = (ArrayType)b;

                // int[] and int[,] differ here, rank 1 against rank 2, even though the element
                // type is the same.
                if (aArray.Rank != bArray.Rank)
                    return false;

                return AreEqual(aArray.ElementType, bArray.ElementType);
            }

            // Var marks a type's generic parameter and MVar a method's, so a type's parameter
            // never equals a method's parameter.
            if (aMetadataType is MetadataType.Var or MetadataType.MVar || bMetadataType is MetadataType.Var or MetadataType.MVar)
            {
                if (aMetadataType != bMetadataType)
                    return false;

                return AreGenericParametersEqual((GenericParameter)a, (GenericParameter)b);
            }

            if (aMetadataType == MetadataType.ByReference || bMetadataType == MetadataType.ByReference)
            {
                if (aMetadataType != bMetadataType)
                    return false;
                return AreEqual(((ByReferenceType)a).ElementType, ((ByReferenceType)b).ElementType);
            }

            if (aMetadataType == MetadataType.Pointer || bMetadataType == MetadataType.Pointer)
            {
                if (aMetadataType != bMetadataType)
                    return false;
                return AreEqual(((PointerType)a).ElementType, ((PointerType)b).ElementType);
            }

            if (aMetadataType == MetadataType.RequiredModifier || bMetadataType == MetadataType.RequiredModifier)
            {
                if (aMetadataType != bMetadataType)
                    return false;
                var aModifier = (RequiredModifierType)a;
                var bModifier = (RequiredModifierType)b;
                // Both the modifier type and the wrapped element type must match.
                return AreEqual(aModifier.ModifierType, bModifier.ModifierType)
                       && AreEqual(aModifier.ElementType, bModifier.ElementType);
            }

            if (aMetadataType == MetadataType.OptionalModifier || bMetadataType == MetadataType.OptionalModifier)
            {
                if (aMetadataType != bMetadataType)
                    return false;
                var aModifier = (OptionalModifierType)a;
                var bModifier = (OptionalModifierType)b;
                return AreEqual(aModifier.ModifierType, bModifier.ModifierType)
                       && AreEqual(aModifier.ElementType, bModifier.ElementType);
            }

            if (aMetadataType == MetadataType.Pinned || bMetadataType == MetadataType.Pinned)
            {
                if (aMetadataType != bMetadataType)
                    return false;
                return AreEqual(((PinnedType)a).ElementType, ((PinnedType)b).ElementType);
            }

            if (aMetadataType == MetadataType.Sentinel || bMetadataType == MetadataType.Sentinel)
            {
                if (aMetadataType != bMetadataType)
                    return false;
                return AreEqual(((SentinelType)a).ElementType, ((SentinelType)b).ElementType);
            }

            // For plain types, name and namespace are compared first, so Resolve runs only when
            // these match. Equality then rests on both references resolving to the same definition
            // object.
            if (!a.Name.Equals(b.Name) || !a.Namespace.Equals(b.Namespace))
                return false;

            var aDefinition = a.Resolve();
            var bDefinition = b.Resolve();

            return aDefinition == bDefinition;
        }

        private static bool AreGenericParametersEqual(GenericParameter a, GenericParameter b)
        {
            if (ReferenceEquals(a, b))
                return true;
            // Parameters match only at the same position, of the same parameter kind, and under
            // owners that compare equal.
            if (a.Position != b.Position)
                return false;
            if (a.Type != b.Type)
                return false;

            // b.Owner as TypeReference yields null when b's owner is a method, and AreEqual then
            // returns false.
            if (a.Owner is TypeReference ownerType && AreEqual(ownerType, b.Owner as TypeReference))
                return true;

            if (a.Owner is MethodReference ownerMethod && MethodReferenceComparer.AreEqual(ownerMethod, b.Owner as MethodReference))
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

            // The open generic type is compared before the arguments. List<int> against
            // HashSet<int> fails here, and List<int> against List<string> fails in the loop.
            if (!AreEqual(a.ElementType, b.ElementType))
                return false;

            for (var i = 0; i < arguments; i++)
                if (!AreEqual(a.GenericArguments[i], b.GenericArguments[i]))
                    return false;

            return true;
        }

        #region GetHashCode

        /// <summary>
        /// Mirrors AreEqual so that equal references hash equal. Each kind folds in the same parts
        /// its equality branch compares, combining them by multiplying by 486187739 and adding.
        /// </summary>
        public static int ComputeHash(TypeReference a)
        {
            var metadataType = a.MetadataType;
            switch (metadataType)
            {
                case MetadataType.GenericInstance:
                {
                    var genericInstanceType = (GenericInstanceType)a;
                    // For a two-argument instance, h starts as h(element)*486187739 + 31. Each
                    // argument then gives h = h*486187739 + h(arg), so swapping the arguments
                    // changes the result.
                    var hash = ComputeHash(genericInstanceType.ElementType) * 486187739 + 31;

                    for (var i = 0; i < genericInstanceType.GenericArguments.Count; i++)
                        hash = hash * 486187739 + ComputeHash(genericInstanceType.GenericArguments[i]);

                    return hash;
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
                    // Folding in the metadata kind keeps a type parameter and a method parameter
                    // at the same position apart, matching the kind check in AreEqual.
                    var hash = genericParameter.Position.GetHashCode() * 486187739 +
                               ((int)metadataType).GetHashCode();
                    if (genericParameter.Owner is TypeReference ownerType)
                        return hash * 486187739 + ComputeHash(ownerType);

                    if (genericParameter.Owner is MethodReference ownerMethod)
                        return hash * 486187739 + MethodReferenceComparer.ComputeHash(ownerMethod);

                    // An owner that is neither a type nor a method has no hash here, so the method
                    // throws.
                    throw new InvalidOperationException(StringTable.GetString311());
                }

                case MetadataType.ByReference:
                {
                    var casted = (ByReferenceType)a;
                    // ByReference, Pointer, Pinned and Sentinel scale the element hash by
                    // different factors (37, 41, 53 and 59), so for example a by-reference and a
                    // pointer over the same element usually hash apart.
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
                    // Required and optional modifiers use 43 and 47 respectively before folding in
                    // the modifier type.
                    var hash = ComputeHash(casted.ElementType) * 43;
                    hash = hash * 486187739 + ComputeHash(casted.ModifierType);
                    return hash;
                }

                case MetadataType.OptionalModifier:
                {
                    var casted = (OptionalModifierType)a;
                    var hash = ComputeHash(casted.ElementType) * 47;
                    hash = hash * 486187739 + ComputeHash(casted.ModifierType);
                    return hash;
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
                    // Function pointers throw here. AreEqual has no branch for them and compares
                    // them through the name and Resolve path.
                    throw new NotImplementedException(StringTable.GetString312());
                default:
                    // Plain types hash by namespace and full name rather than by the resolved
                    // definition, so hashing never calls Resolve.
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
