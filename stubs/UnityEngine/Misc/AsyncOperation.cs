// Stand-in for Unity's UnityEngine.AsyncOperation and YieldInstruction: an operation whose progress
// and completion are reported by its owner; completed raises the completed event.
using System;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public class AsyncOperation : YieldInstruction
    {
        private float m_Progress;
        private bool m_IsDone;
        private Action<AsyncOperation> m_Completed;

        public bool isDone => m_IsDone;

        public float progress => m_Progress;

        public bool allowSceneActivation { get; set; } = true;

        public int priority { get; set; }

        /// <summary>Raised when the operation finishes (at once for a listener added after that).</summary>
        public event Action<AsyncOperation> completed
        {
            add
            {
                if (m_IsDone) value?.Invoke(this);
                else m_Completed += value;
            }
            remove => m_Completed -= value;
        }

        /// <summary>Called by the operation's owner as work proceeds (0..1).</summary>
        protected internal void SetProgress(float value) => m_Progress = Mathf.Clamp01(value);

        /// <summary>Called by the operation's owner when the work is done.</summary>
        protected internal void SetDone()
        {
            if (m_IsDone) return;
            m_Progress = 1f;
            m_IsDone = true;
            var completedHandlers = m_Completed;
            m_Completed = null;
            completedHandlers?.Invoke(this);
        }
    }
}
