/*
 * Keeps items that carry an id of type T0 in a serialized list, plus a lazily built dictionary for
 * id lookup. The dictionary is not serialized: it is reset to null after deserialization and
 * rebuilt from the list on the first TryGetById. While the dictionary is null, the mutators touch
 * only the list; once it exists, they keep it in step with the list.
 */
using System;
using System.Collections.Generic;
using EncodedStrings;
using LogicToolkit;
using UnityEngine;


namespace Internal
{
	[IgnoreGenerator]
	[Serializable]
	internal class IdentifiedList<T0, T1> : System.Collections.Generic.ICollection<T1>, IReadOnlyCollection<T1>, ISerializationCallbackReceiver
		where T1 : IIdentifiable<T0>
	{
		public static string Label() => StringTable.GetString43();

		public int Count => _List.Count;
		bool System.Collections.Generic.ICollection<T1>.IsReadOnly => ((System.Collections.Generic.ICollection<T1>)_List).IsReadOnly;
		
		[SerializeField]
		private List<T1> _List = new();
		private Dictionary<T0, T1> _Dict = null;

		public IdentifiedList() { }
			
		public IdentifiedList(IEnumerable<T1> values)
		{
			_List = new List<T1>();
			_Dict = null;
			foreach (var t in values)
				this.Add(t);
		}

		public void Add(T1 value)
		{
			// Once the dictionary exists, a duplicate id makes Dictionary.Add throw before the
			// item reaches the list; without the dictionary the duplicate is stored and only
			// logged later by CreateDict.
			if (_Dict is not null)
				_Dict.Add(value.Id, value);

			_List.Add(value);
		}

		public int IndexOf(T1 value)
		{
			return _List.IndexOf(value);
		}
		
		public T1 GetAt(int index)
		{
			return _List[index];
		}

		public bool TryGetById(T0 id, out T1 value)
		{
			if (_Dict is null)
				CreateDict();

			return _Dict.TryGetValue(id, out value);
		}

		public bool RemoveById(T0 id)
		{
			if (TryGetById(id, out var value))
			{
				// List.Remove drops the first element that equals the item found by id.
				_List.Remove(value);
				_Dict.Remove(id);
				return true;
			}

			return false;
		}

		public bool Remove(T1 value)
		{
			if (_List.Remove(value))
			{
				if (_Dict is not null)
					return _Dict.Remove(value.Id);

				return true;
			}

			return false;
		}
		
		public void RemoveAt(int index)
		{
			var value = _List[index];
			if (_Dict is not null)
				_Dict.Remove(value.Id);

			_List.RemoveAt(index);
		}

		public void Clear()
		{
			_List.Clear();
			if (_Dict is not null)
				_Dict.Clear();
		}

		public bool Contains(T1 value)
		{
			return _List.Contains(value);
		}

		public void CopyTo(T1[] array, int arrayIndex)
		{
			_List.CopyTo(array, arrayIndex);
		}

		public List<T1>.Enumerator GetItemEnumerator()
		{
			return _List.GetEnumerator();
		}

		System.Collections.Generic.IEnumerator<T1> System.Collections.Generic.IEnumerable<T1>.GetEnumerator() { return GetItemEnumerator(); }
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetItemEnumerator(); }

		void ISerializationCallbackReceiver.OnBeforeSerialize() { }

		private void CreateDict()
		{
			_Dict = new Dictionary<T0, T1>();
			foreach (var kvp in _List)
			{
				// Null entries are skipped; for a duplicate id, Debug.LogError reports the type
				// and id, and the earlier item keeps that id.
				if (kvp is null)
					continue;

				try
				{
					_Dict.Add(kvp.Id, kvp);
				}
				catch
				{
					Debug.LogError(string.Format(StringTable.GetString44(), kvp.GetType(), kvp.Id));
				}
			}
		}
		
		void ISerializationCallbackReceiver.OnAfterDeserialize()
		{
			// Discarding the dictionary makes the next lookup rebuild it from the freshly
			// deserialized list.
			_Dict = null;
		}
	}
}
