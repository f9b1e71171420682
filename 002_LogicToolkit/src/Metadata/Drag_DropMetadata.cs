using UnityEngine;
using UnityEngine.UIElements;

namespace Metadata
{ 
    /// <summary>
    /// Stores drag payloads under the full name of T0, so each payload type has its own slot and
    /// payload types cannot clash.
    /// </summary>
    internal class DragDataHelper<T0> : SingletonBase<T0>
        where T0 : SingletonBase<T0>, new()
    {
        private static readonly string DataKey;

        static DragDataHelper()
        {
            DataKey = typeof(T0).FullName;
        }

        /// <summary>
        /// Startup a drag adventure!
        /// </summary> 
        public static void SetDragData(ref StartDragArgs a, T0 b)
        {
            a.SetGenericData(DataKey, b);
        }

        /// <summary>
        /// Startup a drag adventure!
        /// </summary>
        public static void SetDragData(T0 a)
        {
            UnityEditor.DragAndDrop.SetGenericData(DataKey, a);
        }

        /// <summary>
        /// Get data of the current drag and drop operation
        /// </summary>
        public static T0 GetDragData() => UnityEditor.DragAndDrop.GetGenericData(DataKey) as T0;
    }

    /// <summary>
    /// Lazy singleton without locking; it is meant for main-thread editor use.
    /// </summary>
    internal class SingletonBase<T0> where T0 : SingletonBase<T0>, new()
    {
        private static T0 _instance;

        public static T0 Instance()
        {
            if (_instance == null) _instance = new T0();
            return _instance;
        }
    }
}
