/*
 * Wraps a Unity-serialized List<T> and raises one parameterless change callback after each
 * mutation. Handlers live in a single multicast delegate that is updated without locks through
 * CompareExchange retry loops. SetNotifying(false) mutes callbacks, and changes made while muted
 * are not replayed when notifying is turned back on. The index setter, Clear and Remove stay
 * silent when nothing changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Threading;
using EncodedStrings;
using LogicToolkit;
using UnityEngine;


namespace Core
{
	[Serializable]
	[IgnoreGenerator]
	internal class ObservableList<T> : IList<T>, IList
	{
		private static EqualityComparer<T> _Comparer = EqualityComparer<T>.Default;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private Action _Changed;

		[SerializeField]
		private List<T> _Values = new();

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool _IsNotifying = true;

		internal static string Caption() => StringTable.GetString19();

		/// <summary>
		/// Retries until no other thread replaced _Changed between the read and the swap; each
		/// retry combines with the freshly read delegate, so a concurrent add is not lost.
		/// </summary>
		public void AddChangedHandler(Action handler)
		{
			var current = _Changed;
			Action previous;
			do
			{
				previous = current;
				var combined = (Action)Delegate.Combine(previous, handler);
				current = Interlocked.CompareExchange(ref _Changed, combined, previous);
			} while (current != previous);
		}

		/// <summary>
		/// Same retry loop as AddChangedHandler; Delegate.Remove drops the last matching entry, and
		/// removing a handler that is absent leaves the delegate as it was.
		/// </summary>
		public void RemoveChangedHandler(Action handler)
		{
			var current = _Changed;
			Action previous;
			do
			{
				previous = current;
				var remaining = (Action)Delegate.Remove(previous, handler);
				current = Interlocked.CompareExchange(ref _Changed, remaining, previous);
			} while (current != previous);
		}

		public bool IsNotifying() => _IsNotifying;

		public void SetNotifying(bool value) => _IsNotifying = value;

		private void NotifyChanged()
		{
			if (IsNotifying())
				_Changed?.Invoke();
		}

		public T this[int index]
		{
			get => _Values[index];
			set
			{
				// Assigning a value equal under EqualityComparer<T>.Default changes nothing and
				// raises no callback.
				if (_Comparer.Equals(_Values[index], value))
					return;

				_Values[index] = value;
				NotifyChanged();
			}
		}

		public int Count => _Values.Count;

		bool ICollection<T>.IsReadOnly => ((ICollection<T>)_Values).IsReadOnly;

		bool IList.IsFixedSize => ((IList)_Values).IsFixedSize;

		bool IList.IsReadOnly => ((IList)_Values).IsReadOnly;

		bool ICollection.IsSynchronized => ((ICollection)_Values).IsSynchronized;

		object ICollection.SyncRoot => ((ICollection)_Values).SyncRoot;

		object IList.this[int index]
		{
			get => this[index];
			// The cast throws InvalidCastException for a value of the wrong type; otherwise the
			// typed setter applies the same equality skip.
			set => this[index] = (T)value;
		}

		public ObservableList() { }

		public ObservableList(IEnumerable<T> values)
		{
			AddRange(values);
		}

		public void Add(T item)
		{
			_Values.Add(item);
			NotifyChanged();
		}

		public void Clear()
		{
			// Clearing an already empty list raises no callback.
			if (_Values.Count == 0)
				return;

			_Values.Clear();
			NotifyChanged();
		}

		public bool Contains(T item)
		{
			return _Values.Contains(item);
		}

		public void CopyTo(T[] array, int arrayIndex)
		{
			_Values.CopyTo(array, arrayIndex);
		}

		public void AddRange(IEnumerable<T> values)
		{
			_Values.AddRange(values);
			// Raises one callback for the whole batch, and raises it even when values is empty.
			NotifyChanged();
		}

		public List<T>.Enumerator GetItemEnumerator()
		{
			return _Values.GetEnumerator();
		}

		IEnumerator<T> IEnumerable<T>.GetEnumerator() { return GetItemEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return GetItemEnumerator(); }

		public int IndexOf(T item)
		{
			return _Values.IndexOf(item);
		}

		public void Insert(int index, T item)
		{
			_Values.Insert(index, item);
			NotifyChanged();
		}

		public bool Remove(T item)
		{
			// A missing item returns false without a callback.
			if (!_Values.Remove(item))
				return false;

			NotifyChanged();
			return true;
		}

		public void RemoveAt(int index)
		{
			_Values.RemoveAt(index);
			NotifyChanged();
		}

		/// <summary>
		/// Joins the items with a separator and formats each with its index and value; an empty
		/// list yields a single fixed string instead.
		/// </summary>
		public override string ToString()
		{
			var builder = new StringBuilder();
			if (_Values.Count != 0)
			{
				for (var i = 0; i < _Values.Count; i++)
				{
					if (i != 0)
						builder.Append(StringTable.GetString45());

					builder.Append(string.Format(StringTable.GetString46(), i, _Values[i]));
				}
			}
			else
			{
				builder.Append(StringTable.GetString47());
			}

			return builder.ToString();
		}

		int IList.Add(object value)
		{
			Add((T)value);
			// Returns the new item's index; for example, adding to a 3-item list returns 3.
			return Count - 1;
		}

		bool IList.Contains(object value) => ((IList)_Values).Contains(value);

		int IList.IndexOf(object value) => ((IList)_Values).IndexOf(value);

		void IList.Insert(int index, object value) => Insert(index, (T)value);

		void IList.Remove(object value) => Remove((T)value);

		void ICollection.CopyTo(Array array, int index) => ((ICollection)_Values).CopyTo(array, index);
	}
}
