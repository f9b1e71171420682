/*
 * Presents a serialized array as a read-only list of pooled editors, one per array element, kept
 * in array order in m_list. An optional list of array indices (sorting) sets a display order: the
 * indexers, Count, IndexOf and removal work in display positions and map them to array indices,
 * while GetItemAt, enumeration and MoveItem work in array order. Growth, moves and removals edit
 * the serialized array and then bring m_list back in step with it. Elements come from
 * PooledPropertyEditor<T>.Get and are handed back through Release before they leave m_list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEditor;
using Metadata;

namespace Reflection
{
	internal class SerializedList<T> : ElementListBase, IList<T>, IList, IDisposable
		where T : PooledPropertyEditor<T>, new()
	{
		#region Properties

		public T this[int index]
		{
			get
			{
				// Turns a display position into an array index, so with sorting [2,0,1] this[0]
				// returns the element at array index 2.
				index = MapIndex( index );
				return m_list[index];
			}
			set => throw new NotSupportedException();
		}

		object IList.this[int index]
		{
			get
			{
				index = MapIndex( index );
				return m_list[index];
			}
			set => throw new NotSupportedException();
		}

		public int Count => m_mappings?.Count ?? GetItemCount();

		public bool IsReadOnly => true;

		/// <summary>
		/// Array indices in display order; null shows every element in array order.
		/// </summary>
		public List<int> sorting
		{
			get => m_mappings;
			set => m_mappings = value;
		}

		bool IList.IsFixedSize => true;

		bool ICollection.IsSynchronized => ((ICollection)m_list).IsSynchronized;

		object ICollection.SyncRoot => ((ICollection)m_list).SyncRoot;

		#endregion

		#region Events

		event Action m_collectionModified;

		public void AddItemAdded( Action handler ) => m_collectionModified += handler;

		public void RemoveItemAdded( Action handler ) => m_collectionModified -= handler;

		event Action<T> m_elementAdded;

		public event Action<T> ElementAdded
		{
			add => m_elementAdded += value;
			remove => m_elementAdded -= value;
		}

		#endregion

		#region Constructors

		public SerializedList( SerializedProperty property ) : base( property )
		{
			// The list must exist before Refresh runs, because Refresh first releases and clears
			// it.
			m_list = new List<T>();

			Refresh();

		}

		#endregion

		#region Methods

		public void Refresh()
		{
			// Elements from the previous build go back to the pool before a new one is taken for
			// each array index.
			ReleaseElements();

			for( int i = 0; i < Property.arraySize; i++ )
			{
				SerializedProperty elementProperty = Property.GetArrayElementAtIndex( i );

				T element = PooledPropertyEditor<T>.Get( elementProperty );
				m_list.Add( element );
			}

			// A rebuild discards the display order, so the list reads in array order again.
			m_mappings = null;
			// Only Refresh raises the handlers registered through AddItemAdded.
			m_collectionModified?.Invoke();
		}

		public int MapIndex( int index )
		{
			// Without mappings the index passes through unchanged; with mappings, an index outside
			// the mapping list makes List<int> throw.
			index = m_mappings?[index] ?? index;
			return index;
		}

		public int GetItemCount() => m_list.Count;

		public T AddItem()
		{
			// The post-increment yields the old size as the new element's index: a size of 3 gives
			// index 3 and grows the array to 4.
			int index = Property.arraySize++;
			SerializedProperty elementProperty = Property.GetArrayElementAtIndex( index );

			T element = PooledPropertyEditor<T>.Get( elementProperty );

			// Handlers run before the element joins m_list, so IndexOf still returns -1 for it
			// inside them.
			m_elementAdded?.Invoke( element );

			m_list.Add( element );

			return element;
		}

		public void AddItems( int count )
		{
			int oldArraySize = Property.arraySize;
			// The array grows once, then each new slot from the old size upward gets its own
			// element and ElementAdded call.
			Property.arraySize += count;

			for( int i = oldArraySize; i < Property.arraySize; i++ )
			{
				SerializedProperty elementProperty = Property.GetArrayElementAtIndex( i );
				T element = PooledPropertyEditor<T>.Get( elementProperty );
				m_elementAdded?.Invoke( element );

				m_list.Add( element );
			}
		}

		void ICollection<T>.Add( T item )
		{
			throw new NotSupportedException();
		}

		public void Clear()
		{
			ReleaseElements();
			Property.arraySize = 0;
		}

		public bool Contains( T item )
		{
			return IndexOf( item ) >= 0;
		}

		void ICollection<T>.CopyTo( T[] array, int arrayIndex )
		{
			throw new NotSupportedException();
		}

		public IEnumerator<T> GetEnumerator()
		{
			return m_list.GetEnumerator();
		}

		public T GetItemAt( int index )
		{
			return m_list[index];
		}

		public int IndexOfElement( T item )
		{
			// Null gives -1 without a search; otherwise the result is the element's array index.
			return ReferenceEquals( item, null ) ? -1 : m_list.IndexOf( item );
		}

		public int IndexOf( T item )
		{
			int untracked = IndexOfElement( item );

			// With a display order, the array index becomes its position in that order: with
			// sorting [2,0,1], the element at array index 0 is at position 1.
			if( m_mappings is not null && untracked != -1 )
			{
				untracked = m_mappings.IndexOf( untracked );
			}

			return untracked;
		}

		public void MoveItem( int a, int b )
		{
			// a and b are array indices passed straight to the serialized array, so reordering is
			// refused while a display order is set.
			if( m_mappings is not null )
			{
				throw new NotSupportedException();
			}

			if( a == b ) return;

			Property.MoveArrayElement( a, b );

			LogicToolkit.UnityEditorBridge.EditorGUIUtilityBridge.MoveArrayExpandedState( Property, a, b );

			// Every element is rebuilt from the reordered array, and this also clears any display
			// order.
			Refresh();
		}

		public void ApplyChanges()
		{
			// Writes the edits made through Property, such as array size changes, back to the
			// serialized object's targets.
			Property.serializedObject.ApplyModifiedProperties();
		}

		void IList<T>.Insert( int index, T item )
		{
			throw new NotSupportedException();
		}

		public bool Remove( T item )
		{
			// IndexOf yields a display position, the same kind of index that OnRemoveAt maps back
			// to an array index.
			int index = IndexOf( item );
			if( index < 0 )
			{
				return false;
			}

			RemoveAt( index );
			return true;
		}

		protected override void OnRemoveAt( int index )
		{
			// The index arrives as a display position; a mapped index outside the array leaves
			// everything unchanged.
			index = MapIndex( index );

			int propertyCount = Property.arraySize;

			if( index >= 0 && index < propertyCount )
			{
				SerializedProperty currentProperty = Property.GetArrayElementAtIndex( index );

				// Each later element's expanded flag is copied to its predecessor, so the flags
				// stay with the elements that shift down: with A=false, B=true, C=false and index
				// 0, slot 0 becomes true and slot 1 false.
				for( int i = index + 1; i < propertyCount; i++ )
				{
					SerializedProperty srcProperty = Property.GetArrayElementAtIndex( i );

					if( srcProperty is null )
					{
						continue;
					}

					currentProperty.isExpanded = srcProperty.isExpanded;
					currentProperty = srcProperty;
				}

				// Elements from the index to the end are tied to indices that are about to shift,
				// so they go back to the pool; removing from the end keeps the earlier positions
				// valid.
				for( int i = m_list.Count - 1; i >= index; i-- )
				{
					PooledPropertyEditor<T>.Release( m_list[i] );

					m_list.RemoveAt( i );
				}

				Property.DeleteArrayElementAtIndex( index );

				// After the deletion, the tail is rebuilt from the shortened array.
				for( int i = index; i < Property.arraySize; i++ )
				{
					SerializedProperty elementProperty = Property.GetArrayElementAtIndex( i );

					T element = PooledPropertyEditor<T>.Get( elementProperty );
					m_list.Add( element );
				}

				if( m_mappings is not null )
				{
					// List<int>.Remove drops the entry whose value is the deleted array index, not
					// the entry at that position.
					m_mappings.Remove( index );
					
					// Higher array indices shift down by one: sorting [2,0,1] with array index 0
					// removed becomes [2,1], then [1,0].
					for( int i = 0; i < m_mappings.Count; i++ )
					{
						if( m_mappings[i] > index )
						{
							m_mappings[i] = m_mappings[i] - 1;
						}
					}
				}
			}
		}

		#region LEGACY

		int IList.Add( object o )
		{
			throw new NotSupportedException();
		}

		bool IList.Contains( object o )
		{
			// An object that is not a T becomes null, and IndexOfElement reports null as -1.
			return IndexOf( o as T ) >= 0;
		}

		void ICollection.CopyTo( Array array, int index )
		{
			throw new NotSupportedException();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return m_list.GetEnumerator();
		}

		int IList.IndexOf( object o )
		{
			return o is T t ? IndexOf( t ) : -1;
		}

		void IList.Insert( int index, object value )
		{
			throw new NotSupportedException();
		}

		void IList.Remove( object o )
		{
			// A missing item gives -1, which OnRemoveAt ignores after mapping when no mappings are
			// set.
			RemoveAt( IndexOf( o as T ) );
		}

		#endregion

		#region Implementation

		void ReleaseElements()
		{
			for( int i = 0; i < m_list.Count; i++ )
			{
				T element = m_list[i];
				PooledPropertyEditor<T>.Release( element );
			}
			m_list.Clear();
		}

		public void Dispose()
		{
			// Disposing returns the current elements to the pool and leaves the serialized array
			// as it is.
			ReleaseElements();
		}

		#endregion

		#endregion

		#region Fields

		readonly List<T> m_list;

		List<int> m_mappings;

		#endregion
	}
}
