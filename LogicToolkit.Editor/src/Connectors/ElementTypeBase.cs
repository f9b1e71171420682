/*
 * Models a type built from one element type, such as a pointer, by wrapping a ReflectedType and
 * letting each subclass append a suffix after the element's name. Name, FullName and the
 * INameProvider label are each built once with a pooled StringBuilder and cached in a state/value
 * field pair. FullName reuses the label. The label reuses the element's own label when the element
 * is also an element type, so suffixes stack outward. Namespace, generic arguments and
 * ContainsGenericParameters pass through to the element, while the field, property, method, event
 * and nested-type lists come back empty.
 */
using System;
using System.Collections.Generic;
using LogicToolkit.Editors;
using Metadata;
using Reflection;

namespace Connectors
{
    [Serializable]
    abstract class ElementTypeBase : TypeModel, INameProvider
    {
        /// <summary>
        /// The wrapped type. Every name and pass-through member reads it, so it must be non-null
        /// before any of them is called.
        /// </summary>
        [UnityEngine.SerializeReference] ReflectedType _ElementType;
        /// <summary>
        /// Adds the subclass's marker after the element's name. A pointer appends '*', so an
        /// element Name of Int32 gives the Name Int32*.
        /// </summary>
        protected abstract void AppendSuffix(System.Text.StringBuilder builder);

        public override string Namespace() => _ElementType.Namespace();

        public override string Name()
        {
                // Only Unset builds the name, so the element's name is read once per instance.
                // Setted skips both cases and returns the cached string.
                switch (_nameCacheState)
                {
                    case CacheState.Unset:
                        using (StringBuilderPool.Get(out var sb))
                        {
                            sb.Append(_ElementType.Name());
                            AppendSuffix(sb);
                            _nameCacheValue = sb.ToString();
                            _nameCacheState = CacheState.Setted;
                        }
                        break;
                    case CacheState.Null:
                        _nameCacheValue = null;
                        break;
                }
                return _nameCacheValue;
        }

        public override string FullName()
        {
                switch (_fullNameCacheState)
                {
                    case CacheState.Unset:
                        // A null element full name makes this type's full name null too. The Null
                        // state stored below then keeps returning null without asking the element
                        // again.
                        if (_ElementType.FullName() == null)
                        {
                            _fullNameCacheValue = null;
                        }
                        else
                        {
                            // When the element has a full name, FullName is the label. For
                            // example, element System.Int32 under a pointer gives System.Int32*.
                            _fullNameCacheValue = ((INameProvider)this).Label();
                        }
                        _fullNameCacheState =
                            _fullNameCacheValue == null ? CacheState.Null : CacheState.Setted;
                        break;
                    case CacheState.Null:
                        _fullNameCacheValue = null;
                        break;
                }
                return _fullNameCacheValue;
        }

        string INameProvider.Label()
        {
                switch (_labelCacheState)
                {
                    case CacheState.Unset:

                        using (StringBuilderPool.Get(out var sb))
                        {
                            // When the element is itself an element type, its label is used so
                            // suffixes nest: a pointer to a pointer to System.Int32 reads
                            // System.Int32**. Other elements give their FullName, which may be
                            // null and then adds nothing before the suffix.
                            if (_ElementType is INameProvider middle)
                            {
                                sb.Append(middle.Label());
                            }
                            else
                            {
                                sb.Append(_ElementType.FullName());
                            }
                            AppendSuffix(sb);

                            _labelCacheValue = sb.ToString();
                            _labelCacheState = CacheState.Setted;
                        }
                        break;
                    case CacheState.Null:
                        _labelCacheValue = null;
                        break;
                }
                return _labelCacheValue;
        }

        public override bool ContainsGenericParameters() => _ElementType.ContainsGenericParameters();

        public override ReflectedType ElementType()
        {
            return _ElementType;
        }

        /// <summary>
        /// Each state/value pair caches one string. The state starts Unset, and the first call to
        /// the matching method fills the value.
        /// </summary>
        private CacheState _nameCacheState = CacheState.Unset;
        private string _nameCacheValue = null;

        private CacheState _fullNameCacheState = CacheState.Unset;
        private string _fullNameCacheValue = null;

        private CacheState _labelCacheState = CacheState.Unset;
        private string _labelCacheValue = null;
        public ElementTypeBase(ReflectedType elementType)
        {
            this._ElementType = elementType;
        }
        /// <summary>
        /// Fields, properties, methods, events and nested types are always empty. Constructors,
        /// interfaces and constraints still come from TypeModel's stored arrays.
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

        public override IReadOnlyList<ReflectedType> NestedTypes()
        {
            return Array.Empty<ReflectedType>();
        }
    }
}
