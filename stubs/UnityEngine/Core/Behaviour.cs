// Stand-in for Unity's UnityEngine.Behaviour and MonoBehaviour: components that can be enabled;
// enabling runs OnEnable, disabling runs OnDisable; the engine loop calls Start, Update and the rest.
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class Behaviour : Component
    {
        internal bool m_Enabled = true;
        internal bool m_EnabledState;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if ((object)gameObject == null || !gameObject.activeInHierarchy) return;
                if (value) Activate();
                else SetDisabledState();
            }
        }

        /// <summary>Enabled, on an active GameObject (already so in Awake, before OnEnable runs).</summary>
        public bool isActiveAndEnabled => m_Enabled && !m_Destroyed && (object)gameObject != null && gameObject.activeInHierarchy;

        internal override void Activate()
        {
            base.Activate();
            if (m_Destroyed || !m_Enabled || m_EnabledState || !gameObject.activeInHierarchy || !RunsScripts) return;
            m_EnabledState = true;
            if (this is MonoBehaviour) Messages.Send(this, "OnEnable");
        }

        internal override void Deactivate() => SetDisabledState();

        private void SetDisabledState()
        {
            if (!m_EnabledState) return;
            m_EnabledState = false;
            if (this is MonoBehaviour) Messages.Send(this, "OnDisable");
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_Started;

        public MonoBehaviour()
        {
            Engine.RegisterBehaviour(this);
        }
    }
}
