/*
 * A pool of StringBuilder instances guarded by a lock and cleared on release, with a disposable
 * handle that returns a builder when disposed.
 */
using System;
using System.Text;
using global::UnityEngine.Pool;
namespace Metadata
{
    internal struct PooledHandle<T> : IDisposable where T : class
    {
        private readonly T value;
        private readonly IObjectPool<T> pool;
        public PooledHandle(T value, IObjectPool<T> pool)
        {
            this.value = value;
            this.pool = pool;
        }

        public void Dispose()
        {
            lock (pool)
            {
                pool.Release(value);
            }
        }
    }

    /// <summary>
    /// Every access locks the pool object, and PooledHandle locks that same instance, so handle
    /// disposal and direct calls share one lock.
    /// </summary>
    internal static class StringBuilderPool
    {
        /// <summary>
        /// The third argument is the release action: builders are emptied as they go back, so Get
        /// always hands out an empty builder.
        /// </summary>
        private static readonly ObjectPool<StringBuilder> pool = new ObjectPool<StringBuilder>(
            () => new StringBuilder(),
            null,
            (x) => x.Clear()
            );

        public static StringBuilder Get()
        {
            lock (pool)
            {
                return pool.Get();
            }
        }

        public static PooledHandle<StringBuilder> Get(out StringBuilder builder)
        {
            lock (pool)
            {
                builder = pool.Get();
                return new PooledHandle<StringBuilder>(builder, pool);
            }
        }

        public static void Release(StringBuilder builder)
        {
            lock (pool)
            {
                pool.Release(builder);
            }
        }
    }
}
