using System;
using UnityEngine;

namespace Game
{
    /// <summary>
    /// The example's own behaviour, whose members the generated script nodes call: a property, a
    /// method, an event, an awaitable method, an operation done over frames, and a float field and
    /// vector fields to tween.
    /// </summary>
    public class Counter : MonoBehaviour
    {
        public float Speed;

        public Vector3 Position;

        public Quaternion Rotation = Quaternion.identity;

        public Color Tint = Color.white;

        public int Count { get; set; }

        public event Action<int> Changed;

        private FrameOperation m_Load;

        public int Add(int amount)
        {
            Count += amount;
            Changed?.Invoke(Count);
            return Count;
        }

        public Awaitable WaitFrameAsync() => Awaitable.NextFrameAsync();

        /// <summary>An operation that is done after the given number of frames, as a load would be.</summary>
        public AsyncOperation LoadAsync(int frames) => m_Load = new FrameOperation(frames);

        private void Update() => m_Load?.Step();

        private sealed class FrameOperation : AsyncOperation
        {
            private readonly int m_Frames;
            private int m_Frame;

            public FrameOperation(int frames) => m_Frames = Math.Max(frames, 1);

            public void Step()
            {
                if (isDone) return;
                SetProgress(++m_Frame / (float)m_Frames);
                if (m_Frame == m_Frames) SetDone();
            }
        }
    }
}
