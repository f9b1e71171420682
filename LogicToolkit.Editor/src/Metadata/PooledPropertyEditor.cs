/*
 * Pooling for small editor wrappers around SerializedProperty, plus a list base with a
 * removed-index event. Subclasses look up child properties in Initialize, which runs on every
 * bind, and can reset state in OnBind, which runs whenever an editor goes back through Release.
 * ElementListBase keeps its own copy of a property, and RemoveAt tells subscribers the index
 * before the subclass performs the removal.
 */
using System;
using System.Threading;
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.Pool;
using UnityEngine.UIElements;
using Object = UnityEngine.Object;

namespace Metadata
{
    /// <summary>
    /// Pooled wrapper around a SerializedProperty. Get binds the instance to a property, and
    /// Dispose or Release returns it to the shared pool for T.
    /// </summary>
    internal abstract class PooledPropertyEditor<T> : IDisposable where T : PooledPropertyEditor<T>, new()
    {
        public SerializedProperty Property { get; private set; }

        protected abstract void Initialize();

        /// <summary>
        /// Subclasses supply the public parameterless constructor that the new() constraint needs
        /// for the pool's factory.
        /// </summary>
        protected PooledPropertyEditor()
        {
        }

        public void Bind(SerializedProperty property)
        {
            this.Property = property;
            // Initialize runs on every bind, including reuse, so anything a subclass derives from
            // the property must be refreshed there.
            this.Initialize();
        }

        public void Dispose()
        {
            Release(this as T);
        }

        protected virtual void OnBind()
        {
        }

        public static T Get(SerializedProperty property)
        {
            T editor = pool.Get();
            editor.Bind(property);
            return editor;
        }

        public static PooledObject<T> Get(SerializedProperty property, out T editor)
        {
            // The handle returned here releases through the Unity pool directly when disposed, so
            // OnBind does not run on this path, unlike Release.
            PooledObject<T> pooledObject = pool.Get(out editor);
            editor.Bind(property);
            return pooledObject;
        }

        public static void Release(T editor)
        {
            // OnBind runs before the editor goes back, while Property still holds the last bound
            // property.
            editor.OnBind();
            pool.Release(editor);
        }

        /// <summary>
        /// One static pool per closed T, with Unity's default collection check and size limit.
        /// </summary>
        private static ObjectPool<T> pool = new ObjectPool<T>(
            () => new T(),
            null,
            null,
            null
            );
    }

    internal abstract class ElementListBase
    {
        private event Action<int> indexRemoved;

        public SerializedProperty Property { get; private set; }

        /// <summary>
        /// Lock-free add: the combined delegate is stored only if the field still holds the
        /// delegate it was built from; otherwise the loop retries with the current value.
        /// </summary>
        public void AddIndexRemovedHandler(Action<int> handler)
        {
            var oldValue = indexRemoved;
            Action<int> tmp;
            Action<int> newValue;
            do
            {
                tmp = oldValue;
                newValue = (Action<int>)Delegate.Combine(tmp, handler);
                oldValue = Interlocked.CompareExchange(ref indexRemoved, newValue, tmp);
            } while (oldValue != tmp);
        }

        /// <summary>
        /// Same retry loop as the add; removing a handler that was never added leaves the delegate
        /// unchanged.
        /// </summary>
        public void RemoveIndexRemovedHandler(Action<int> handler)
        {
            var oldValue = indexRemoved;
            Action<int> tmp;
            Action<int> newValue;
            do
            {
                tmp = oldValue;
                newValue = (Action<int>)Delegate.Remove(tmp, handler);
                oldValue = Interlocked.CompareExchange(ref indexRemoved, newValue, tmp);
            } while (oldValue != tmp);
        }

        protected abstract void OnRemoveAt(int index);
        public ElementListBase(SerializedProperty property)
        {
            // Copy gives the list its own iterator, so a caller that keeps iterating its property
            // does not move this one.
            this.Property = property.Copy();
        }

        public void RemoveAt(int index)
        {
            // Handlers receive the index before OnRemoveAt runs, while the element is still in
            // place.
            indexRemoved?.Invoke(index);
            this.OnRemoveAt(index);
        }
    }
}
