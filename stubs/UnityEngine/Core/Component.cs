// Stand-in for Unity's UnityEngine.Component: a part of a GameObject.
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_GameObject;
        internal bool m_Awoken;

        public GameObject gameObject => m_GameObject;

        public Transform transform => m_GameObject?.transform;

        public override string name
        {
            get => (object)m_GameObject != null ? m_GameObject.name : base.name;
            set
            {
                if ((object)m_GameObject != null) m_GameObject.name = value;
                else base.name = value;
            }
        }

        public Component GetComponent(System.Type type) => m_GameObject.GetComponent(type);

        public T GetComponent<T>() => m_GameObject.GetComponent<T>();

        public bool TryGetComponent<T>(out T component) => m_GameObject.TryGetComponent(out component);

        public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();

        public void GetComponents<T>(List<T> results) => m_GameObject.GetComponents(results);

        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_GameObject.GetComponentsInChildren<T>(includeInactive);

        public T GetComponentInChildren<T>(bool includeInactive) => m_GameObject.GetComponentInChildren<T>(includeInactive);

        /// <summary>The GameObject became active in the hierarchy (or the component was added to an active one).</summary>
        internal virtual void Activate()
        {
            if (!m_Awoken && RunsScripts)
            {
                m_Awoken = true;
                if (this is MonoBehaviour) Messages.Send(this, "Awake");
            }
        }

        internal virtual void Deactivate()
        {
        }

        /// <summary>In the editor, out of play mode, a script's messages don't run (no [ExecuteAlways] here).</summary>
        internal bool RunsScripts => !(this is MonoBehaviour) || !Application.isEditor || Application.isPlaying;
    }
}
