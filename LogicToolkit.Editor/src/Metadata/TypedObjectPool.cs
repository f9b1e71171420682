/*
 * Pool whose idle items may be of different runtime types, all held as T. Get(Type) hands back an
 * idle item of exactly that type or creates one by reflection. Release puts an item back unless
 * the idle list has reached maxSize, in which case the destroy action runs instead. Clear runs the
 * destroy action on every idle item and resets the created count. CountAll counts the items this
 * pool has created, and CountActive is that count minus the idle ones.
 */
namespace Metadata
{
    internal class TypedObjectPool<T> : global::System.IDisposable where T : class
    {
        /// <summary>
        /// Holds the idle items, whose count CountInactive reads; Get removes from it and Release
        /// adds to it.
        /// </summary>
        internal readonly global::System.Collections.Generic.List<T> Items;
        /// <summary>
        /// Optional hooks, any of which may be null: one runs on every Get, one on every Release
        /// before the size check, and one on items that Release or Clear drops.
        /// </summary>
        private readonly global::System.Action<T> actionOnGet;
        private readonly global::System.Action<T> actionOnRelease;
        private readonly global::System.Action<T> actionOnDestroy;
        private readonly int maxSize;
        /// <summary>
        /// When set, Release scans the idle list and throws if the item is already there, at a cost
        /// linear in the list's length.
        /// </summary>
        internal bool CollectionCheck;
        public int CountAll { get; private set; }

        public int CountInactive
        {
            get
            {
                return Items.Count;
            }
        }

        public int CountActive
        {
            get
            {
                return CountAll - CountInactive;
            }
        }

        public TypedObjectPool(global::System.Action<T> actionOnGet = null, global::System.Action<T> actionOnRelease = null, global::System.Action<T> actionOnDestroy = null, bool collectionCheck = true, int defaultCapacity = 10, int maxSize = 10000)
        {
            // maxSize must be at least 1; defaultCapacity only presizes the idle list.
            if (!(maxSize > 0)) throw new global::System.ArgumentException(Localization.StringTable.GetString313(), Localization.StringTable.GetString314());
            Items = new global::System.Collections.Generic.List<T>(defaultCapacity);
            this.maxSize = maxSize;
            this.actionOnGet = actionOnGet;
            this.actionOnRelease = actionOnRelease;
            this.actionOnDestroy = actionOnDestroy;
            CollectionCheck = collectionCheck;
        }

        public T Get(global::System.Type type)
        {
            T result;
            result = default(T);
            // The search runs from the end of the list and needs an exact type match, so a derived
            // instance is never reused for a request of its base type.
            int last = Items.Count - 1;
            for (int i = last; !(i < 0); i--)
            {
                T item = Items[i];
                if (item.GetType() == type)
                {
                    if (!(i == last))
                    {
                        // The match is swapped with the last item and the end is removed, which
                        // avoids shifting the list; for example, with idle items [A, B, C] and A
                        // wanted, C moves to index 0, A moves to index 2, and the removal leaves
                        // [C, B].
                        T lastItem = Items[last];
                        Items[i] = lastItem;
                        Items[last] = item;
                        Items.RemoveAt(last);
                    }
                    else
                    {
                        Items.RemoveAt(i);
                    }

                    result = item;
                    break;
                }
            }

            // No idle item of that exact type: a new one is built with the parameterless
            // constructor. The "as T" cast yields null if the type does not derive from T.
            if (result == null)
            {
                result = global::System.Activator.CreateInstance(type) as T;
                // Only newly created items raise CountAll; reused ones leave it unchanged.
                int count = CountAll;
                CountAll = count + 1;
            }

            actionOnGet?.Invoke(result);
            return result;
        }

        public global::LogicToolkit.Editors.PooledObject<T> Get(global::System.Type type, out T item)
        {
            T instance;
            item = instance = Get(type);
            // Disposing the handle passes the item to Release, so the collection check and the
            // size limit both apply.
            return new global::LogicToolkit.Editors.PooledObject<T>(instance, new global::System.Action<T>(Release));
        }

        public void Release(T item)
        {
            if (CollectionCheck && Items.Count > 0)
            {
                for (int i = 0; i < Items.Count; i++)
                {
                    // Compares references, so a distinct item that merely compares equal does not
                    // trip the check.
                    if ((object)item == (object)Items[i]) throw new global::System.InvalidOperationException(Localization.StringTable.GetString315());
                }
            }

            actionOnRelease?.Invoke(item);
            // For example, with maxSize 2 and two idle items, a third release runs the destroy
            // hook and the item is not kept.
            if (CountInactive < maxSize)
            {
                Items.Add(item);
            }
            else
            {
                actionOnDestroy?.Invoke(item);
            }
        }

        public void Clear()
        {
            if ((object)actionOnDestroy != null)
            {
                global::System.Collections.Generic.List<T>.Enumerator enumerator = Items.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    actionOnDestroy(enumerator.Current);
                }
            }

            Items.Clear();
            // CountAll restarts at zero, so items still handed out are no longer included in
            // CountActive.
            CountAll = 0;
        }

        public void Dispose()
        {
            // Disposing only clears the pool, which stays usable afterwards.
            Clear();
        }
    }
}
