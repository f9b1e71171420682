// Stand-in for Unity's UnityEngine.Transform: the parent/child hierarchy of GameObjects (no
// positions are kept: nothing is rendered).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> m_Children = new();
        private Transform m_Parent;

        public Transform parent
        {
            get => m_Parent;
            set => SetParent(value);
        }

        public Transform root
        {
            get
            {
                var current = this;
                while ((object)current.m_Parent != null) current = current.m_Parent;
                return current;
            }
        }

        public int childCount => m_Children.Count;

        public Transform GetChild(int index) => m_Children[index];

        /// <summary>Moves the GameObject under parent (null: to the scene root); active states follow.</summary>
        public void SetParent(Transform parent)
        {
            if (ReferenceEquals(parent, m_Parent)) return;
            bool wasActive = gameObject.activeInHierarchy;
            m_Parent?.m_Children.Remove(this);
            m_Parent = parent;
            if ((object)parent != null)
            {
                parent.m_Children.Add(this);
                gameObject.MoveToScene(parent.gameObject.scene);
            }
            bool isActive = gameObject.activeInHierarchy;
            if (wasActive != isActive) gameObject.OnActiveInHierarchyChanged(isActive);
        }

        internal void DetachFromParent()
        {
            m_Parent?.m_Children.Remove(this);
            m_Parent = null;
        }

        /// <summary>
        /// This iterates a copy of the child list, so children added or removed during the loop are
        /// not seen. Unity's enumerator reads the live children by index.
        /// </summary>
        public IEnumerator GetEnumerator() => m_Children.ToArray().GetEnumerator();
    }
}
