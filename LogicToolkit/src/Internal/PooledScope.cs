/*
 * Keeps a per-type stack of pooled scopes. Acquire makes a new scope current for an owner.
 * Disposing that scope restores the previous one and runs the callbacks registered on it.
 * ComputeNode registers its MarkDirty here so it becomes dirty when the scope that was current at
 * its last compute ends. Scopes go back to the pool on dispose and are cleared there.
 */
using System;
using System.Threading;
using EncodedStrings;
using UnityEngine;
using UnityEngine.Pool;

namespace Internal
{
    internal class PooledScope<T> : IDisposable where T : class
    {
        private static ObjectPool<PooledScope<T>> pool = new ObjectPool<PooledScope<T>>(
            () => new PooledScope<T>(),
            null,
            scope => scope.Clear(),
            null,
            true,
            10,
            10000);

        /// <summary>
        /// This field is static per closed generic type, so PooledScope&lt;Node&gt; and
        /// PooledScope&lt;NodeComponent&gt; each track their own current scope.
        /// </summary>
        private static PooledScope<T> currentScope = null;

        private Action disposeCallbacks;
        private PooledScope<T> previous;
        private T owner;

        private PooledScope()
        {
        }

        internal static PooledScope<T> GetCurrent() => currentScope;

        private static void SetCurrent(PooledScope<T> scope) => currentScope = scope;

        public static IDisposable Acquire(T owner)
        {
            var current = GetCurrent();
            // Acquiring again for the owner that is already current returns null instead of
            // nesting. A using statement accepts null, so the outer scope stays in charge.
            if (current != null && current.owner == owner)
                return null;

            var scope = pool.Get();
            scope.owner = owner;
            scope.previous = GetCurrent();
            SetCurrent(scope);
            return scope;
        }

        internal void AddDisposeCallback(Action callback)
        {
            Action current = disposeCallbacks;
            Action expected;
            // This is a lock-free update: it retries until no other write has replaced the
            // delegate between the read and the swap.
            do
            {
                expected = current;
                var combined = (Action)Delegate.Combine(expected, callback);
                current = Interlocked.CompareExchange(ref disposeCallbacks, combined, expected);
            }
            while (current != expected);
        }

        internal void RemoveDisposeCallback(Action callback)
        {
            Action current = disposeCallbacks;
            Action expected;
            do
            {
                expected = current;
                var remaining = (Action)Delegate.Remove(expected, callback);
                current = Interlocked.CompareExchange(ref disposeCallbacks, remaining, expected);
            }
            while (current != expected);
        }

        void IDisposable.Dispose()
        {
            // Only the current scope may be disposed. An out-of-order dispose only logs a warning
            // and leaves the stack unchanged.
            if (GetCurrent() != this)
            {
                Debug.LogWarning(StringTable.GetString21());
                return;
            }

            // The previous scope is restored before the callbacks run, so any code they trigger
            // sees the outer scope as current.
            SetCurrent(previous);
            disposeCallbacks?.Invoke();
            pool.Release(this);
        }

        private void Clear()
        {
            disposeCallbacks = null;
            previous = null;
            owner = default;
        }
    }
}
