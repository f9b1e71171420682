using UnityEngine;
using UnityEngine.UIElements;

namespace Metadata
{ 
    /// <summary>
    /// Stores drag payloads under the full name of T, so each payload type has its own slot and
    /// payload types cannot clash.
    /// </summary>
    internal class DragDataHelper<T> : SingletonBase<T>
        where T : SingletonBase<T>, new()
    {
        private static readonly string DataKey;

        static DragDataHelper()
        {
            DataKey = typeof(T).FullName;
        }

        /// <summary>
        /// Startup a drag adventure!
        /// </summary> 
        public static void SetDragData(ref StartDragArgs a, T b)
        {
            a.SetGenericData(DataKey, b);
        }

        /// <summary>
        /// Startup a drag adventure!
        /// </summary>
        public static void SetDragData(T a)
        {
            UnityEditor.DragAndDrop.SetGenericData(DataKey, a);
        }

        /// <summary>
        /// Get data of the current drag and drop operation
        /// </summary>
        public static T GetDragData() => UnityEditor.DragAndDrop.GetGenericData(DataKey) as T;
    }

    /// <summary>
    /// Lazy singleton without locking; it is meant for main-thread editor use.
    /// </summary>
    internal class SingletonBase<T> where T : SingletonBase<T>, new()
    {
        private static T _instance;

        public static T Instance()
        {
            if (_instance == null) _instance = new T();
            return _instance;
        }
    }
}
