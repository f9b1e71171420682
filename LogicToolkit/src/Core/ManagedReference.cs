/*
 * Holds one class-typed object that Unity serializes by reference, together with a long id for it.
 * Before serialization, if a value is held and SerializableTypes.IsValidReferenceId rejects the
 * stored id, the id is looked up with FindManagedReferenceId and kept only if that result is
 * valid. After deserialization the subclass hook runs first; then, if SubGraphObject.IsCloning()
 * is true, the instance adds itself to SubGraphObject.wireMappers. ResolveId rereads the id from
 * Unity for a given host object.
 */
using System;
using EncodedStrings;
using Internal;
using LogicToolkit;
using UnityEngine;


namespace Core
{
	[Serializable]
	[IgnoreGenerator]
	internal class ManagedReference<T0> : IIdentifiable<long>, ISerializationCallbackReceiver, IIdResolver, IValueSource<T0>
		where T0 : class
	{
		[SerializeReference]
		private T0 _ManagedReferenceValue;

		internal static string Title() => StringTable.GetString6();

		internal static string Hint() => StringTable.GetString92();

		public long Id => _Id;

		public T0 GetManagedReference() => _ManagedReferenceValue;

		T0 IValueSource<T0>.GetValue() => _ManagedReferenceValue;
		
		protected void SetManagedReference(T0 value) => _ManagedReferenceValue = value;

		/// <summary>
		/// Starts at -2 and stays there until OnBeforeSerialize or ResolveId assigns an id.
		/// </summary>
		[SerializeField]
		private long _Id = -2;
		
		public ManagedReference() { }
		
		public ManagedReference(T0 objectValue)
		{
			_ManagedReferenceValue = objectValue;
		}
		
		/// <summary>
		/// Called before Unity serializes
		/// </summary>
		protected virtual void OnBeforeSerialize()
		{
		}

		/// <summary>
		/// Called after Unity deserializes
		/// </summary>
		protected virtual void OnAfterDeserialize()
		{
		}

		void ISerializationCallbackReceiver.OnBeforeSerialize()
		{
			if (_ManagedReferenceValue is not null && !SerializableTypes.IsValidReferenceId(_Id))
			{
				var newkey = SerializableTypes.FindManagedReferenceId(_ManagedReferenceValue);
				if (SerializableTypes.IsValidReferenceId(newkey))
					_Id = newkey;
			}

			// The subclass hook runs after the id step, so an override sees the final _Id.
			OnBeforeSerialize();
		}

		void ISerializationCallbackReceiver.OnAfterDeserialize()
		{
			OnAfterDeserialize();

			if (SubGraphObject.IsCloning())
				SubGraphObject.wireMappers.Add(this);
		}

		/// <summary>
		/// Returns the pair (previous id, current id); when no value is held, _Id is untouched and
		/// both items are equal.
		/// </summary>
		ValueTuple<long, long> IIdResolver.ResolveId(UnityEngine.Object @object)
		{
			var oldkey = _Id;
			if (GetManagedReference() is not null)
				_Id = UnityEngine.Serialization.ManagedReferenceUtility.GetManagedReferenceIdForObject(@object, GetManagedReference());

			return new(oldkey, _Id);
		}
	}
}
