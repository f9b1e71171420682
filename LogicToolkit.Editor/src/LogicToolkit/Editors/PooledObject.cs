/*
 * Disposable handle pairing an instance with a release callback; disposing passes the instance to
 * that callback, and a default handle does nothing.
 */
using System;

namespace LogicToolkit.Editors
{
    public readonly struct PooledObject<T> : IDisposable where T : class
    {
        readonly T inst;
        readonly Action<T> release;

        internal PooledObject(T inst, Action<T> release)
        {
            this.inst    = inst;
            this.release = release;
        }

        void IDisposable.Dispose() => release?.Invoke(inst);
    }
}
