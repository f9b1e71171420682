/*
 * Runs an attached task component and leaves through Completed with a bool result. A disabled
 * component completes at once with result true. Otherwise, activation switches the component on
 * and, unless the player is still starting play, runs the first update immediately. Each update
 * calls the component's update hook and then polls it as a task. Success and Failure set the
 * result and transition; any other status keeps the node waiting.
 */
using Internal;
using UnityEngine;

namespace LogicToolkit
{
    [System.Serializable][MenuName("")][FieldGroup("Tasks", "_Component", true, new string[]{})][UssClass("execute-node")][AssetGuid("")]
    internal sealed class TaskNode : ExecuteNode, IUpdateReceiver, IPauseReceiver
    {
        public const string GroupName = "Tasks";
        internal const string CompletedPortName = "_Completed";
        internal const string ResultPortName = "_Result";

        [SerializeField]
        private OutputTransitionPort _Completed = new OutputTransitionPort();

        [SerializeField]
        private OutputDataPort<bool> _Result = new OutputDataPort<bool>();

        internal const string ComponentFieldName = "_Component";

        [SerializeField]
        [AllowedTypes(new System.Type[]
        {
            typeof(TaskComponent), 
            typeof(EventComponent), 
            typeof(EvaluateComponent)
        })][ExtendedTypes(new System.Type[]
        {
            typeof(TaskExtendedEventComponent), 
            typeof(TaskExtendedEvaluateComponent)
        })]
        private NodeComponentData _Component = new();

        protected override void OnActivated()
        {
            base.OnActivated();
            if (_Component.IsEnabled() == false)
            {
                // The result is set before the transition, so it already holds the outcome when
                // the transition runs.
                _Result.SetValue(true);
                Transition(_Completed, true);
            }
            else
            {
                NodeComponent component=_Component.GetManagedReference();
                if (component is IActivatable setupComponent)
                {
                    setupComponent.IsActive = true;
                }
                // While play is starting, the first poll waits for the regular update. Otherwise
                // it happens during activation, so a task that succeeds at once completes without
                // waiting for the next update.
                if (Player.GetIsStartingPlay() == false)
                {
                    OnUpdate();
                }
            }
        }

        public void OnUpdate()
        {
            NodeComponent component=_Component.GetManagedReference();
            // The node and component scopes wrap every call into the component and are released
            // when the using blocks exit, including when an exception escapes.
            using (PooledScope<Node>.Acquire(this))
            {
                using (PooledScope<NodeComponent>.Acquire(component))
                {
                    if (component is IUpdateReceiver executable)
                    {
                        SafeInvokeExtensions.SafeInvoke(executable);
                    }
                    if (component is ITaskExecutor task)
                    {
                        // Statuses other than Success and Failure fall through with no transition,
                        // so the node stays active and the task is polled again on the next
                        // update.
                        switch (SafeInvokeExtensions.SafeInvoke(task))
                        {
                            case TaskStatus.Success:
                                _Result.SetValue(true);
                                Transition(_Completed, true);
                                break;
                            case TaskStatus.Failure:
                                _Result.SetValue(false);
                                Transition(_Completed, true);
                                break;
                        }
                    }
                }
            }
        }

        protected override void OnDeactivated()
        {
            base.OnDeactivated();
            var c=_Component.GetManagedReference();
            if (c is IActivatable component)
            {
                component.IsActive = false;
            }
        }

        void IPauseReceiver.OnPause(bool pause)
        {
            using (PooledScope<Node>.Acquire(this))
            {
                var c=_Component.GetManagedReference();
                if (c is IPauseReceiver pauseReceiver)
                {
                    using (PooledScope<NodeComponent>.Acquire(c))
                    {
                        SafeInvokeExtensions.SafeInvoke(pauseReceiver, pause);
                    }
                }
            }
        }
    }
}
