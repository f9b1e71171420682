/*
 * Walks the object graph reachable from a target through raw memory offsets and calls
 * AddCompletedHandler(value) on each reached class or struct that implements IPredicate<T0>.
 * TypeHandler.Create builds one handler per type under a lock and caches it. Collection handlers
 * step through array or list elements, complex handlers hold a FieldHandler for each field whose
 * type has a handler, and types with nothing to reach get no handler. Walk takes a pooled
 * WalkContext carrying the value, the optional type filter and per-walk caches, pins the target,
 * and starts at its handler. A false return from AddCompletedHandler stops the descent below that
 * object.
 */
using Internal;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Unity.Collections.LowLevel.Unsafe;
using UnityEngine;
using UnityEngine.Assertions;


namespace Core
{
    [LogicToolkit.IgnoreGenerator]
    static partial class ObjectWalker<T0>
    {
        /// <summary>
        /// Does nothing for a null target or for a type with no handler. The root handler's
        /// decision is preset to true, so the filter is never asked about the target's own type,
        /// neither for the root nor for deeper objects of that type. The context returns to the
        /// pool in finally even when a visit throws.
        /// </summary>
        unsafe static public void Walk(object target, T0 value, Func<Type, bool> filter = null)
        {
            if (target == null) return;

            var type = target.GetType();
            var handler = TypeHandler.Create(type);
            if (handler == null) return;

            var context = pool.Get();
            context.Value = value;
            context.Filter = filter;
            try
            {
                {
                    var complex = handler as ComplexTypeHandler;
                    if (complex != null)
                    {
                        context.SetDecision(complex, true);
                    }
                }
                // Pinning keeps the target from moving while handlers read it through raw
                // addresses.
                using (GCPin.PinObject(target, out var address))
                {
                    handler.Visit(context, address);
                }
            }
            finally
            {
                pool.Release(context);
            }
        }

        /// <summary>
        /// Contexts are reused across walks; Reset is passed as the pool's callback so no value,
        /// filter or cached decision carries over from one walk to the next.
        /// </summary>
        static private LockedPool<WalkContext> pool = new(() => new(), null, c => c.Reset(), null, true, 10, 10000);

        /// <summary>
        /// State for one walk, held between pool.Get and pool.Release.
        /// </summary>
        sealed class WalkContext
        {
            public T0 Value;
            public Func<Type, bool> Filter;


            /// <summary>
            /// Cleared together with the rest of the context, so each walk starts with an empty
            /// set.
            /// </summary>
            public readonly HashSet<nint> visitedAddresses = new();
            /// <summary>
            /// Filter answer per handler for the current walk, so the filter runs at most once per
            /// type per walk.
            /// </summary>
            readonly Dictionary<ComplexTypeHandler, bool> decisions = new();

            public void SetDecision(ComplexTypeHandler handler, bool visit)
            {
                decisions[handler] = visit;
            }

            /// <summary>
            /// With no filter every handler is visited; otherwise the filter is called with the
            /// handler's target type, and its answer is stored for the rest of the walk.
            /// </summary>
            public bool ShouldVisit(ComplexTypeHandler handler)
            {
                if (!decisions.TryGetValue(handler, out var visit))
                {
                    visit = Filter?.Invoke(handler.targetType) ?? true;
                    decisions.Add(handler, visit);
                }
                return visit;
            }

            public void Reset()
            {
                Value = default;
                Filter = null;
                decisions.Clear();
                visitedAddresses.Clear();
            }
        }


        private abstract partial class TypeHandler
        {
            /// <summary>
            /// Static per T0, so these caches are shared by every walk for that T0; the code here
            /// reaches them only through Create, under syncRoot.
            /// </summary>
            private static Dictionary<Type, TypeHandler> handlers = new();
            /// <summary>
            /// Each FieldInfo is examined once and the set is never cleared, so later builds skip
            /// fields already seen; this also stops the recursion when a type refers back to
            /// itself.
            /// </summary>
            private static readonly HashSet<FieldInfo> visitedFields = new();
            /// <summary>
            /// Fields whose type had no handler when they were examined, kept with their owner,
            /// kind and parent so they can be attached later.
            /// </summary>
            private static readonly List<(Type owner, bool isValueType, InheritedTypeHandler parent, FieldInfo field, bool isReference)> pendingFields = new();

            #region statics

            private static object syncRoot = new();
            /// <summary>
            /// Holds the lock for the whole build. When fields were left pending, they are retried
            /// and the type is looked up again, because the retry can create the owner's handler
            /// after the first pass returned null.
            /// </summary>
            static public TypeHandler Create(Type type)
            {
                lock (syncRoot)
                {
                    var result = Create(type, false);
                    if (pendingFields.Count > 0)
                    {
                        ResolvePendingFields();
                        result = Create(type, false);
                    }
                    return result;
                }
            }

            /// <summary>
            /// Retries fields whose type had no handler while it was still being built, until no
            /// more fields gain a handler.
            /// </summary>
            static private void ResolvePendingFields()
            {
                var progress = true;
                while (progress)
                {
                    progress = false;
                    // Iterates backwards so RemoveAt does not shift entries not yet checked. Any
                    // attached field triggers another pass, since the owner handler it registered
                    // can now be found by other pending fields.
                    for (var i = pendingFields.Count - 1; i >= 0; i--)
                    {
                        var (owner, isValueType, parent, field, isReference) = pendingFields[i];
                        var child = Create(field.FieldType, isReference);
                        if (child != null && CreateHandler(owner, isValueType, parent) is ComplexTypeHandler complex)
                        {
                            complex.AddField(field, child);
                            pendingFields.RemoveAt(i);
                            progress = true;
                        }
                    }
                }
                // Fields still without a handler are dropped; they remain in visitedFields, so
                // later builds never examine them again.
                pendingFields.Clear();
            }

            /// <summary>
            /// Returns null for null types, Unity-serializable types and types with nothing to
            /// reach; cached handlers are returned directly.
            /// </summary>
            static private TypeHandler Create(Type type, bool isReference)
            {
                if (type == null) return null;
                if (SerializableTypes.IsUnitySerializable(type)) return null;
                if (handlers.TryGetValue(type, out var result)) return result;

                result = null;

                // Example: List<B>, where B is a class implementing IPredicate<T0>, gets a
                // ListHandler wrapping B's handler; a list whose element type has no handler gets
                // none.
                if (SerializableTypes.IsSupportedCollection(type))
                {
                    var elementType = LogicToolkit.TypeUtility.GetArrayOrListElementType(type);
                    var child = Create(elementType, isReference);
                    if (child != null)
                    {
                        // Building the element handler can register this collection type through
                        // recursion, so the cache is checked again before adding.
                        if (!handlers.TryGetValue(type, out result))
                        {
                            if (type.IsArray)
                            {
                                result = new ArrayHandler(type, child);
                            }
                            else
                            if (SerializableTypes.IsListType(type))
                            {
                                result = new ListHandler(type, child);
                            }
                            handlers.Add(type, result);
                        }
                    }
                    return result;
                }
                else
                {
                    // Only classes get a parent chain built from their base types; structs have
                    // none.
                    InheritedTypeHandler parent = null;

                    var isValueType = type.IsValueType;
                    if (!isValueType)
                    {
                        var baseType = type.BaseType;
                        if (baseType != null && baseType != typeof(object))
                        {
                            parent = Create(baseType, false) as InheritedTypeHandler;
                        }
                    }

                    // A handler is made up front for IPredicate<T0> types, for classes whose base
                    // chain has fields, and for serialized-reference fields, whose runtime type
                    // may differ and is resolved in Visit. Other types get a handler only once a
                    // field with a handler turns up.
                    if (typeof(IPredicate<T0>).IsAssignableFrom(type) || !isValueType && (parent?.HasFields() is true || isReference))
                    {
                        result = CreateHandler(type, isValueType, parent);
                    }

                    // Interfaces have no fields to scan; an interface reached through a reference
                    // field still gets the InheritedTypeHandler made above, which dispatches on
                    // the runtime type.
                    if (!type.IsInterface)
                    {
                        var cache = FieldCache.For(type);
                        foreach (var field in cache.Fields)
                        {
                            var fieldType = field.FieldType;
                            if (visitedFields.Add(field))
                            {
                                var child = Create(fieldType, SerializableTypes.IsSerializeReferenceField(field));
                                if (child != null)
                                {
                                    // The first field that has a handler creates the owner's
                                    // handler lazily.
                                    result ??= CreateHandler(type, isValueType, parent);
                                    if (result is ComplexTypeHandler complex)
                                    {
                                        complex.AddField(field, child);
                                    }
                                }
                                else
                                {
                                    // The parent is stored with the field so a later retry builds
                                    // the owner's handler with the same base chain.
                                    pendingFields.Add((type, isValueType, parent, field, SerializableTypes.IsSerializeReferenceField(field)));
                                }
                            }
                        }
                    }

                    return result;
                }
            }

            /// <summary>
            /// Returns the registered handler when one exists, so the kind and parent chosen first
            /// stand. The handler is registered as soon as it exists, so a field reached later that
            /// refers back to the type finds it.
            /// </summary>
            internal static TypeHandler CreateHandler(Type type, bool isValueType, InheritedTypeHandler parent)
            {
                if (!handlers.TryGetValue(type, out var handler))
                {
                    if (isValueType)
                    {
                        handler = new VisitableHandler(type);
                    }
                    else
                    {
                        handler = new InheritedTypeHandler(type, parent);
                    }
                    handlers.Add(type, handler);
                }
                return handler;
            }
            #endregion

            public readonly bool isValueType;
            public readonly bool isArray;

            public readonly Type targetType;

            public abstract unsafe void Visit(WalkContext context, void* address);

            protected TypeHandler(Type type)
            {
                targetType = type;
                isValueType = type.IsValueType;
                isArray = type.IsArray;
            }
        }


        private abstract class ComplexTypeHandler : TypeHandler
        {
            /// <summary>
            /// One FieldHandler per field; AddField ignores a field already present and returns
            /// false.
            /// </summary>
            private readonly Dictionary<FieldInfo, FieldHandler> fields = new();

            protected internal ComplexTypeHandler(Type type) : base(type)
            {
            }

            public virtual bool HasFields() => fields.Count > 0;

            public bool AddField(FieldInfo field, TypeHandler handler)
            {
                if (fields.ContainsKey(field))
                {
                    return false;
                }
                fields.Add(field, new(field, handler));
                return true;
            }

            /// <summary>
            /// Visits the fields in the dictionary's enumeration order, each at its offset from
            /// address.
            /// </summary>
            public unsafe void VisitFields(WalkContext context, void* address)
            {
                foreach (var pair in fields)
                {
                    var head = pair.Value;
                    head.VisitField(context, address);
                }
            }
        }


        /// <summary>
        /// Handler for structs. It calls AddCompletedHandler only when the struct implements
        /// IPredicate&lt;T0&gt;; otherwise it just descends into the struct's fields.
        /// </summary>
        private class VisitableHandler : ComplexTypeHandler
        {
            private readonly VisitDelegate visitDelegate;

            protected internal VisitableHandler(Type type) : base(type)
            {
                // A delegate over InvokeVisitable<type> is built once per type, so later visits
                // avoid reflection.
                if (typeof(IPredicate<T0>).IsAssignableFrom(type))
                {
                    var info = typeof(VisitableHandler).GetMethod(nameof(InvokeVisitable), BindingFlags.Static | BindingFlags.NonPublic);
                    var info0 = info.MakeGenericMethod(type);
                    visitDelegate = (VisitDelegate)Delegate.CreateDelegate(typeof(VisitDelegate), info0);
                }
            }

            /// <summary>
            /// Preserve keeps this method, reached only through reflection, from being removed by
            /// code stripping.
            /// </summary>
            [UnityEngine.Scripting.Preserve]
            static private unsafe bool InvokeVisitable<TVisitable>(WalkContext context, void* address) where TVisitable : struct, IPredicate<T0>
            {
                // AsRef views the struct where it lies at address, and the generic constraint
                // calls the method on it there rather than on a boxed copy.
                return UnsafeUtility.AsRef<TVisitable>(address).AddCompletedHandler(context.Value);
            }

            public override unsafe void Visit(WalkContext context, void* address)
            {
                // The filter is checked first, so an excluded type is neither called nor descended
                // into.
                if (!context.ShouldVisit(this)) return;

                var flag = true;
                if(visitDelegate!=null)
                {
                    try
                    {
                        // A thrown exception is logged and flag stays true, so the fields are
                        // still visited; only a false return skips them.
                        flag = visitDelegate(context, address);
                    }
                    catch(Exception exception)
                    {
                        UnityEngine.Debug.LogException(exception);
                    }
                }

                if (flag)
                {
                    VisitFields(context, address);
                }
            }

            internal unsafe delegate bool VisitDelegate(WalkContext context, void* address);
        }



        /// <summary>
        /// Handler for classes. It keeps the base class's handler so that fields declared further
        /// up the hierarchy are visited too.
        /// </summary>
        unsafe private class InheritedTypeHandler : ComplexTypeHandler
        {
            private readonly InheritedTypeHandler parent;

            protected internal InheritedTypeHandler(Type type, InheritedTypeHandler parent) : base(type)
            {
                this.parent = parent;
            }

            /// <summary>
            /// True when this class or any ancestor handler has fields.
            /// </summary>
            public override bool HasFields() => base.HasFields() || parent?.HasFields() is true;

            public override unsafe void Visit(WalkContext context, void* address)
            {
                var handler = this;
                var target = PointerHelper.ReadPointer<object>(address);

                var type = target.GetType();
                // When the runtime type differs from the declared one, as with a subclass or a
                // class behind an interface field, the runtime type's handler is used so its extra
                // fields and predicate are reached. Without such a handler, this one is used.
                // Create takes the lock itself.
                if (type != targetType)
                {
                    handler = Create(type) as InheritedTypeHandler;
                    handler ??= this;
                }


                // The filter is asked about the handler chosen above, not necessarily the declared
                // type's.
                if (!context.ShouldVisit(handler)) return;


                var flag = true;
                // An exception is logged and the descent continues; only a false return skips the
                // fields.
                if (target is IPredicate<T0> predicate)
                {
                    try
                    {
                        flag = predicate.AddCompletedHandler(context.Value);
                    }
                    catch(Exception e)
                    {
                        UnityEngine.Debug.LogException(e);
                    }
                }

                if (flag)
                {
                    handler.VisitFields(context, address);

                    // Ancestors are visited after the object's own fields, so for class B : A the
                    // fields of B come before those of A.
                    for (var ancestor = handler.parent; ancestor != null; ancestor = ancestor.parent)
                    {
                        ancestor.VisitFields(context, address);
                    }
                }
            }
        }


        /// <summary>
        /// Visits each element of an array with the element type's handler.
        /// </summary>
        private class ArrayHandler : TypeHandler
        {
            private readonly TypeHandler elementHandler;
            private readonly int elementSize;

            protected internal ArrayHandler(Type type, TypeHandler elementHandler) : base(type)
            {
                this.elementHandler = elementHandler;
                // Value-type elements sit inline, so the stride is the struct's size; reference
                // elements are stored as pointers, so the stride is IntPtr.Size. Example: with an
                // 8-byte struct, element 3 is at data + 24.
                elementSize = this.elementHandler.isValueType? UnsafeUtility.SizeOf(this.elementHandler.targetType) : IntPtr.Size;
            }

            public override unsafe void Visit(WalkContext context, void* address)
            {
                var array = PointerHelper.ReadPointer<Array>(address);
                VisitElements(context, array, array.Length);
            }

            protected unsafe void VisitElements(WalkContext context, Array array, int count)
            {
                // The array stays pinned while raw element addresses are in use.
                using (GCPin.PinArray(array, out var data))
                {
                    for (var index = 0; index < count; index++)
                    {
                        var element = (void*)((byte*)data + index * elementSize);
                        elementHandler.TryVisit(context, element);
                    }
                }
            }
        }


        private class ListHandler : ArrayHandler
        {
            /// <summary>
            /// Byte offset of List&lt;T&gt;'s private _items backing array, found once per list
            /// type through reflection.
            /// </summary>
            private readonly int itemsOffset;

            protected unsafe internal ListHandler(Type type, TypeHandler elementHandler) : base(type, elementHandler)
            {
                var info = type.GetField("_items", BindingFlags.Instance | BindingFlags.NonPublic);
                itemsOffset = UnsafeUtility.GetFieldOffset(info);
            }

            /// <summary>
            /// Only the first list.Count slots are visited, because the backing array can be longer
            /// than the list. Example: a list with capacity 8 and 3 items visits 3 elements.
            /// </summary>
            public override unsafe void Visit(WalkContext context, void* address)
            {
                var list = PointerHelper.ReadPointer<IList>(address);
                var items = (byte*)address + itemsOffset;
                // Reads the pointer stored in the _items slot to reach the backing array itself.
                items = (byte*)*(nint*)items;
                var array = PointerHelper.ReadPointer<Array>(items);
                VisitElements(context, array, list.Count);
            }
        }


        /// <summary>
        /// Offset and handler for one field, computed once when the field is attached.
        /// </summary>
        private class FieldHandler
        {
            public readonly int offset;
            public readonly Type fieldType;
            private readonly TypeHandler handler;

            public FieldHandler(FieldInfo field, TypeHandler handler)
            {
                offset = UnsafeUtility.GetFieldOffset(field);
                fieldType = field.FieldType;
                this.handler = handler;
            }

            public unsafe void VisitField(WalkContext context, void* address)
            {
                // The field's address is the container's address plus the precomputed offset.
                var field = (void*)((byte*)address + offset);
                handler.TryVisit(context, field);
            }
        }
    }
}
