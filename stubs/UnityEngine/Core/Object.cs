// Stand-in for Unity's UnityEngine.Object: instance ids, names, hide flags, Unity's null
// comparison for destroyed objects, Instantiate (a deep copy through the serializer) and Destroy.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class Object
    {
        private static int s_NextInstanceId;
        private static readonly Dictionary<int, Object> s_Live = new();

        private readonly int m_InstanceID;
        private string m_Name = string.Empty;
        internal bool m_Destroyed;

        public Object()
        {
            lock (s_Live)
            {
                m_InstanceID = ++s_NextInstanceId;
                s_Live.Add(m_InstanceID, this);
            }
        }

        public virtual string name
        {
            get => m_Name;
            set => m_Name = value ?? string.Empty;
        }

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() => m_InstanceID;

        /// <summary>The live (not destroyed) object with this instance id, or null.</summary>
        internal static Object FindObjectFromInstanceID(int instanceID)
        {
            lock (s_Live)
            {
                return s_Live.TryGetValue(instanceID, out var obj) ? obj : null;
            }
        }

        /// <summary>A snapshot of every live object, in creation order.</summary>
        internal static List<Object> GetLiveObjects()
        {
            lock (s_Live)
            {
                var list = new List<Object>(s_Live.Values);
                list.Sort((a, b) => a.m_InstanceID.CompareTo(b.m_InstanceID));
                return list;
            }
        }

        /// <summary>Marks the object destroyed: from now on it compares equal to null.</summary>
        internal void MarkDestroyed()
        {
            m_Destroyed = true;
            lock (s_Live)
            {
                s_Live.Remove(m_InstanceID);
            }
        }

        private static bool IsNativeObjectAlive(Object o) => !o.m_Destroyed;

        private static bool CompareBaseObjects(Object lhs, Object rhs)
        {
            bool lhsNull = (object)lhs == null;
            bool rhsNull = (object)rhs == null;
            if (lhsNull && rhsNull) return true;
            if (rhsNull) return !IsNativeObjectAlive(lhs);
            if (lhsNull) return !IsNativeObjectAlive(rhs);
            return ReferenceEquals(lhs, rhs);
        }

        public static bool operator ==(Object x, Object y) => CompareBaseObjects(x, y);
        public static bool operator !=(Object x, Object y) => !CompareBaseObjects(x, y);
        public static implicit operator bool(Object exists) => !CompareBaseObjects(exists, null);

        public override bool Equals(object other)
        {
            var otherObject = other as Object;
            if (otherObject == null && other != null && !(other is Object)) return false;
            return CompareBaseObjects(this, otherObject);
        }

        public override int GetHashCode() => m_InstanceID;

        public override string ToString() => $"{name} ({GetType().FullName})";

        /// <summary>
        /// Destroys the object at the end of the frame (after t seconds of game time if t &gt; 0):
        /// OnDisable and OnDestroy run then, and the object compares equal to null after it.
        /// </summary>
        public static void Destroy(Object obj, float t)
        {
            if ((object)obj == null) return;
            Engine.QueueDestroy(obj, t);
        }

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if ((object)obj == null) return;
            Engine.DestroyNow(obj);
        }

        public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);

        /// <summary>The object (a GameObject, or a component's GameObject) survives scene unloads.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject gameObject = target as GameObject;
            if ((object)gameObject == null && target is Component component) gameObject = component.gameObject;
            if ((object)gameObject == null) return;
            gameObject.transform.root.gameObject.MoveToScene(SceneManagement.SceneManager.DontDestroyOnLoadScene);
        }

        /// <summary>
        /// A deep copy made through the serializer: serialized fields are copied, references to the
        /// original (or to its components and children) point to the copy, and the copy's
        /// serialization callbacks, Awake and OnEnable run. A component's whole GameObject is copied.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);

        public static Object Instantiate(Object original)
        {
            if ((object)original == null || original.m_Destroyed) throw new ArgumentException("The Object you want to instantiate is null.");
            return ObjectCloner.Clone(original);
        }
    }
}
