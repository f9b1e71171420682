/*
 * Shares one static pool of Stack<T> per T. Stacks are cleared when released, and RentPooled
 * returns a handle whose Dispose hands the stack back.
 */
using System.Collections.Generic;
using LogicToolkit;
using UnityEngine.Pool;


namespace Internal
{
	[IgnoreGenerator]
	internal class StackPool<T>
	{
		private static readonly ObjectPool<Stack<T>> _Pool = new ObjectPool<Stack<T>>(() => new Stack<T>(), actionOnRelease: stack => stack.Clear());
		
		public static Stack<T> Rent()
		{
			return _Pool.Get();
		}
		
		public static PooledObject<Stack<T>> RentPooled(out Stack<T> result)
		{
			return _Pool.Get(out result);
		}
		
		public static void Return(Stack<T> value)
		{
			_Pool.Release(value);
		}
	}
}
