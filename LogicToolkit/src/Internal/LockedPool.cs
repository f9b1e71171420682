/*
 * Wraps Unity's ObjectPool with a single lock, so Get, Release and Clear called from several
 * threads never run inside the pool at the same time. The constructor arguments pass straight to
 * ObjectPool, and Dispose only clears the pool.
 */
using System;
using UnityEngine.Pool;


namespace Internal
{
	internal class LockedPool<T> : IDisposable where T : class
	{
		private readonly ObjectPool<T> _Pool;

		private readonly object _Locker = new object();

		public LockedPool(Func<T> createFunc, Action<T> actionOnGet = null, Action<T> actionOnRelease = null,
			Action<T> actionOnDestroy = null, bool collectionCheck = true,
			int defaultCapacity = 10, int maxSize = 10000)
		{
			_Pool = new ObjectPool<T>(createFunc, actionOnGet, actionOnRelease, actionOnDestroy, collectionCheck,
				defaultCapacity, maxSize);
		}

		public T Get()
		{
			lock (_Locker)
				return _Pool.Get();
		}

		public void Release(T objToPool)
		{
			lock (_Locker)
				_Pool.Release(objToPool);
		}

		public void Clear()
		{
			lock (_Locker)
				_Pool.Clear();
		}

		public void Dispose()
		{
			Clear();
		}
	}
}
