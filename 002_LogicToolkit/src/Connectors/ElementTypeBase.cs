using System;
using System.Collections.Generic;
using LogicToolkit.Editors;
using Metadata;
using Reflection;

namespace Connectors
{
    /// <summary>
    /// Base for types built from an element type plus a suffix. Name, full name and Label are each
    /// computed once and cached separately.
    /// </summary>
    [Serializable]
    abstract class ElementTypeBase : TypeModel, INameProvider
    {
        [UnityEngine.SerializeReference] ReflectedType _ElementType;
        protected abstract void AppendSuffix(System.Text.StringBuilder builder);

        /// <summary>
        /// Namespace and generic arguments are taken directly from the element type. _ElementType
        /// must not be null, or these throw.
        /// </summary>
        public override string Namespace() => _ElementType.Namespace();

        public override string Name()
        {
                switch (__shortSpellingState)
                {
                    case CacheState.Unset:
                        using (StringBuilderPool.Get(out var sb))
                        {
                            sb.Append(_ElementType.Name());
                            AppendSuffix(sb);
                            __shortSpellingValue = sb.ToString();
                            __shortSpellingState = CacheState.Setted;
                        }
                        break;
                    case CacheState.Null:
                        __shortSpellingValue = null;
                        break;
                }
                return __shortSpellingValue;
        }

        public override string FullName()
        {
                // Unlike the other caches, this one records Null. If the element type's FullName
                // is null, this FullName stays null from then on and is never recomputed.
                switch (__cachedElementTypeFullNameState)
                {
                    case CacheState.Unset:
                        if (_ElementType.FullName() == null)
                        {
                            __cachedElementTypeFullNameValue = null;
                        }
                        else
                        {
                            // Otherwise the result is the same as Label, which is the element's
                            // label or full name followed by the suffix.
                            __cachedElementTypeFullNameValue = ((INameProvider)this).Label();
                        }
                        __cachedElementTypeFullNameState =
                            __cachedElementTypeFullNameValue == null ? CacheState.Null : CacheState.Setted;
                        break;
                    case CacheState.Null:
                        __cachedElementTypeFullNameValue = null;
                        break;
                }
                return __cachedElementTypeFullNameValue;
        }

        string INameProvider.Label()
        {
                switch (__assemblyOfFullNameSpellingState)
                {
                    case CacheState.Unset:

                        using (StringBuilderPool.Get(out var sb))
                        {
                            // Nested element types use their own Label, so the suffixes chain. An
                            // element "T*" gives "T**".
                            if (_ElementType is INameProvider middle)
                            {
                                sb.Append(middle.Label());
                            }
                            else
                            {
                                sb.Append(_ElementType.FullName());
                            }
                            AppendSuffix(sb);

                            __assemblyOfFullNameSpellingValue = sb.ToString();
                            __assemblyOfFullNameSpellingState = CacheState.Setted;
                        }
                        break;
                    case CacheState.Null:
                        __assemblyOfFullNameSpellingValue = null;
                        break;
                }
                return __assemblyOfFullNameSpellingValue;
        }

        public override bool IsGenericDefinition() => _ElementType.IsGenericDefinition();

        public override ReflectedType ModifierType()
        {
            return _ElementType;
        }

        private CacheState __shortSpellingState = CacheState.Unset;
        private string __shortSpellingValue = null;

        private CacheState __cachedElementTypeFullNameState = CacheState.Unset;
        private string __cachedElementTypeFullNameValue = null;

        private CacheState __assemblyOfFullNameSpellingState = CacheState.Unset;
        private string __assemblyOfFullNameSpellingValue = null;
        public ElementTypeBase(ReflectedType elementType)
        {
            this._ElementType = elementType;
        }
        /// <summary>
        /// Fields, properties, methods, events and interfaces are always empty. Constructors,
        /// nested types and constraints still come from TypeModel's stored arrays.
        /// </summary>
        public override IReadOnlyList<FieldRecord> GetFields()
        {
            return Array.Empty<FieldRecord>();
        }

        public override IReadOnlyList<PropertyDescriptor> GetProperties()
        {
            return Array.Empty<PropertyDescriptor>();
        }

        public override IReadOnlyList<PropertyAccessor> GetMethods()
        {
            return Array.Empty<PropertyAccessor>();
        }

        public override IReadOnlyList<EventRecord> GetEvents()
        {
            return Array.Empty<EventRecord>();
        }

        public override IReadOnlyList<ReflectedType> GenericArguments()
        {
            return _ElementType.GenericArguments();
        }

        public override IReadOnlyList<ReflectedType> Interfaces()
        {
            return Array.Empty<ReflectedType>();
        }
    }
}
