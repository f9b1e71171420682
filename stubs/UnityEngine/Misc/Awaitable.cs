// Stand-in for Unity's UnityEngine.Awaitable: NextFrameAsync completes at the next frame of the
// stand-in's engine loop, whose continuations run on the main thread; BackgroundThreadAsync moves the
// awaiting method to the thread pool and MainThreadAsync back to the main thread.
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class Awaitable
    {
        private readonly object m_Lock = new();
        private bool m_Completed;
        private bool m_Canceled;
        private Action m_Continuation;
        private CancellationTokenRegistration m_Registration;

        public bool IsCompleted
        {
            get
            {
                lock (m_Lock) return m_Completed;
            }
        }

        public Awaiter GetAwaiter() => new Awaiter(this);

        /// <summary>Completes the awaitable as canceled; an awaiting method gets OperationCanceledException.</summary>
        public void Cancel() => Complete(true);

        private void Complete(bool canceled)
        {
            Action continuation;
            lock (m_Lock)
            {
                if (m_Completed) return;
                m_Completed = true;
                m_Canceled = canceled;
                continuation = m_Continuation;
                m_Continuation = null;
            }
            m_Registration.Dispose();
            continuation?.Invoke();
        }

        private void OnCompleted(Action continuation)
        {
            bool runNow;
            lock (m_Lock)
            {
                runNow = m_Completed;
                if (!runNow) m_Continuation += continuation;
            }
            if (runNow) continuation();
        }

        /// <summary>Completes at the start of the next frame's Update phase.</summary>
        public static Awaitable NextFrameAsync(CancellationToken cancellationToken = default)
        {
            var awaitable = new Awaitable();
            if (cancellationToken.CanBeCanceled)
            {
                awaitable.m_Registration = cancellationToken.Register(() => Engine.PostToMainThread(() => awaitable.Complete(true)));
            }
            Engine.OnNextFrame(() => awaitable.Complete(false));
            return awaitable;
        }

        public static BackgroundThreadAwaitable BackgroundThreadAsync() => default;

        public static MainThreadAwaitable MainThreadAsync() => default;

        public struct Awaiter : INotifyCompletion
        {
            private readonly Awaitable m_Awaitable;

            internal Awaiter(Awaitable awaitable)
            {
                m_Awaitable = awaitable;
            }

            public bool IsCompleted => m_Awaitable.IsCompleted;

            public void OnCompleted(Action continuation) => m_Awaitable.OnCompleted(continuation);

            public void GetResult()
            {
                if (m_Awaitable.m_Canceled) throw new OperationCanceledException();
            }
        }
    }

    /// <summary>Awaiting it continues on a thread-pool thread.</summary>
    public struct BackgroundThreadAwaitable : INotifyCompletion
    {
        public bool IsCompleted => Thread.CurrentThread.IsThreadPoolThread;

        public BackgroundThreadAwaitable GetAwaiter() => this;

        public void OnCompleted(Action continuation) => ThreadPool.UnsafeQueueUserWorkItem(_ => continuation(), null);

        public void GetResult()
        {
        }
    }

    /// <summary>Awaiting it continues on the main thread (at once if already there).</summary>
    public struct MainThreadAwaitable : INotifyCompletion
    {
        public bool IsCompleted => Engine.IsMainThread;

        public MainThreadAwaitable GetAwaiter() => this;

        public void OnCompleted(Action continuation) => Engine.PostToMainThread(continuation);

        public void GetResult()
        {
        }
    }
}
