/*
 * Points at a managed reference stored on a Unity object by pairing the owning object with a
 * reference id. It resolves the pair through ManagedReferenceUtility and caches the result until
 * the owner or the id changes. When it is deserialized during a SubGraphObject clone, it registers
 * itself for remapping, and NotifyChanged then moves it to the new owner and id.
 * TypedManagedReference adds a typed view of the same lookup.
 */
using Internal;
using LogicToolkit;
using System;
using System.Collections.Generic;
using Unity.Collections;
using UnityEngine;

namespace Core
{
    [Serializable]
    [IgnoreGenerator]
    class ManagedReferenceHolder : UnityEngine.ISerializationCallbackReceiver, IChangeListener
    {
        internal static string GetRidFieldName() => EncodedStrings.StringTable.GetString95();

        internal static string GetOwnerFieldName() => EncodedStrings.StringTable.GetString77();

        /// <summary>
        /// Resolves again when nothing is cached or when the owner or id differ from the cached
        /// pair. A null result counts as nothing cached, so an unresolved reference is looked up
        /// again on every call.
        /// </summary>
        public object GetManagedReference()
        {
            if (_Reference == null || _CachedOwner != _Owner || _CachedRid != GetRid())
            {
                _CachedOwner = _Owner;
                _CachedRid = GetRid();

                // Without an owner, or with an id that IsValidReferenceId rejects, the result is
                // null.
                if (_Owner != null && SerializableTypes.IsValidReferenceId(GetRid()))
                {
                    _Reference = UnityEngine.Serialization.ManagedReferenceUtility.GetManagedReference(_Owner, GetRid());
                }
                else
                {
                    _Reference = null;
                }
            }
            return _Reference;
        }



        [UnityEngine.SerializeField]
        private long rid = -2L;
        public long GetRid() => rid;

        /// <summary>
        /// Changing the id drops the cached object so the next GetManagedReference resolves it
        /// anew; setting the same id keeps the cache.
        /// </summary>
        internal void SetRid(long value)
        {
            if (rid != value)
            {
                rid = value;
                _Reference = null;
            }
        }

        [UnityEngine.SerializeField]
        private UnityEngine.Object _Owner = null;
        public UnityEngine.Object GetOwner()=>_Owner;

        /// <summary>
        /// Not serialized: the resolved object and the owner and id it came from are rebuilt lazily
        /// after loading.
        /// </summary>
        [NonSerialized]
        private object _Reference = null;
        [NonSerialized]
        private UnityEngine.Object _CachedOwner = null;
        [NonSerialized]
        private long _CachedRid = -2L;



        void UnityEngine.ISerializationCallbackReceiver.OnBeforeSerialize()
        {
        }

        /// <summary>
        /// Only while SubGraphObject reports a clone in progress is the holder added to
        /// graphRemappers, where NotifyChanged can later repoint it.
        /// </summary>
        void UnityEngine.ISerializationCallbackReceiver.OnAfterDeserialize()
        {
            if (LogicToolkit.SubGraphObject.IsCloning())
            {
                LogicToolkit.SubGraphObject.graphRemappers.Add(this);
            }
        }



        /// <summary>
        /// Acts only when this holder's current owner is oldOwner. The first pair whose first id
        /// equals rid supplies the new id, the owner becomes newOwner, and the cache is dropped.
        /// With no matching pair the holder stays unchanged. Example: rid 5 with pairs (3,8),(5,12)
        /// becomes rid 12 on newOwner.
        /// </summary>
        void IChangeListener.NotifyChanged(UnityEngine.Object oldOwner, UnityEngine.Object newOwner, List<(long,long)> changedIds)
        {
            if (oldOwner != _Owner) return;

            foreach (var ids in changedIds)
            {
                if (ids.Item1 == rid)
                {
                    _Owner = newOwner;
                    rid = ids.Item2;
                    _Reference = null;
                    break;
                }
            }
        }
    }



    [Serializable]
    class TypedManagedReference<T0> : ManagedReferenceHolder where T0 : class
    {
        /// <summary>
        /// The as-cast gives null when the stored object is not a T0.
        /// </summary>
        public T0 GetTyped() => GetManagedReference() as T0;

        public static implicit operator T0(TypedManagedReference<T0> reference) => reference.GetTyped();
    }
}
