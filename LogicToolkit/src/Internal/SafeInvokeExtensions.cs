/*
 * Wraps calls into receiver, handler and task callbacks so that a null target is skipped and a
 * thrown exception is caught and logged instead of reaching the caller. Each overload follows the
 * same guard, try and catch pattern and passes the exception to LogInner. LogInner routes it to
 * the owning node when one can be found.
 */
using System;
using LogicToolkit;

namespace Internal
{
    internal static class SafeInvokeExtensions
    {
        public static void SafeInvoke(this IUpdateReceiver receiver)
        {
            // A null receiver is a silent no-op, so callers can invoke optional callbacks without
            // checking first.
            if(receiver == null)
            {
                return;
            }
            try
            {
                receiver.OnUpdate();
            }
            catch(Exception e)
            {
                LogInner(receiver, e);
            }
        }

        public static void SafeInvoke(this IRefreshable receiver)
        {
            if(receiver == null)
            {
                return;
            }
            try
            {
                receiver.Refresh();
            }
            catch(Exception e)
            {
                LogInner(receiver, e);
            }
        }

        public static void SafeInvoke(this ISignalReceiver receiver)
        {
            if(receiver == null)
            {
                return;
            }
            try
            {
                receiver.Apply();
            }
            catch(Exception e)
            {
                LogInner(receiver, e);
            }
        }

        public static void SafeInvoke(this IPauseReceiver receiver, bool isPause)
        {
            if(receiver == null)
            {
                return;
            }
            try
            {
                receiver.OnPause(isPause);
            }
            catch(Exception e)
            {
                LogInner(receiver, e);
            }
        }

        public static void SafeInvoke(this IActionHandler action)
        {
            if(action == null)
            {
                return;
            }
            try
            {
                action.OnAction();
            }
            catch(Exception e)
            {
                LogInner(action, e);
            }
        }

        public static TaskStatus SafeInvoke(this ITaskExecutor task)
        {
            if(task == null)
            {
                // With no task to run, the result is reported as Failure.
                return TaskStatus.Failure;
            }
            try
            {
                return task.OnExecute();
            }
            catch(Exception e)
            {
                LogInner(task, e);
                return TaskStatus.Running;
            }
        }

        /// <summary>
        /// Resolves the node that owns the failing object. That is the object itself if it is a
        /// Node, otherwise the Node of a NodeComponent.
        /// </summary>
        private static void LogInner<T0>(T0 owner, Exception exception) where T0 : class
        {
            Node node = owner as Node;
            if (node == null)
            {
                NodeComponent node2 = owner as NodeComponent;
                if (node2 != null)
                {
                    node = node2.Node;
                }
            }
            // When a node is found, the exception goes to its ReportError. Any other owner falls
            // back to Unity's exception log.
            if (node != null)
            {
                node.ReportError(exception);
            }
            else
            {
                UnityEngine.Debug.LogException(exception);
            }
        }
    }
}
