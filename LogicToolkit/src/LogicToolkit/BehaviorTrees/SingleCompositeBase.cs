/*
 * Base for composites that run one child at a time through a BehaviorTreeRunner. When the owning
 * node is a behavior tree node, it shares the runner that started it: children are pushed onto
 * that runner's stack and ticked by it. Otherwise it rents a private runner and ticks it from
 * OnExecute. Subclasses start children in StartChild and map each child outcome in OnChildResult.
 */
using Core;
using UnityEngine;

namespace LogicToolkit.BehaviorTrees
{
    internal abstract class SingleCompositeBase : CompositeComponent, IPauseReceiver
    {
        private TaskStatus _CurrentStatus = TaskStatus.Failure;
        /// <summary>
        /// True when using the runner from the node's treeContext; only a private runner is
        /// released on deactivation.
        /// </summary>
        private bool _IsEmbedded = false;
        private BehaviorTreeRunner _WireState = null;

        private bool _Evaluated = false;

        protected abstract TaskStatus StartChild();

        protected override void OnActivated()
        {
            base.OnActivated();

            _Evaluated = false;
            _CurrentStatus = TaskStatus.Running;

            var btNode = Node as BehaviorTreeNode;
            if (btNode != null)
            {
                _IsEmbedded = true;
                _WireState = btNode.treeContext;
            }
            else
            {
                _IsEmbedded = false;
                _WireState = BehaviorTreeRunner.Rent();
                _WireState.player = Node.Player;
            }
        }

        protected override void OnDeactivated()
        {
            base.OnDeactivated();

            if (_WireState != null && !_IsEmbedded)
            {
                _WireState.ReleaseAll();
                BehaviorTreeRunner.Return(_WireState);
            }
            _WireState = null;
        }

        protected bool RunChild(BehaviorTreeWire wire)
        {
            if (wire == null)
                return false;
            return _WireState.BeginWire(wire);
        }

        protected void CancelChild(BehaviorTreeWire wire)
        {
            if (wire != null)
            {
                _WireState.UnwindTo(wire);
            }
        }

        protected virtual TaskStatus OnChildResult(bool childSucceeded)
        {
            return childSucceeded ? TaskStatus.Success : TaskStatus.Failure;
        }

        /// <summary>
        /// Stores a child's outcome, which embedded OnExecute reads on its next call.
        /// </summary>
        internal void SetStatus(bool childSucceeded)
        {
            _CurrentStatus = childSucceeded ? TaskStatus.Success : TaskStatus.Failure;
        }

        /// <summary>
        /// Embedded: the first call starts the child and returns. Each later call runs while this
        /// frame is on top, after the child has popped, and maps the stored child outcome.
        /// Standalone: ticks the private runner within the same call and feeds each finished child
        /// to OnChildResult, until a child is still Running or the composite completes. If no child
        /// started, the loop is skipped and StartChild's Failure is returned.
        /// </summary>
        protected sealed override TaskStatus OnExecute()
        {
            //first time evaluation
            if (!_Evaluated)
            {
                _Evaluated = true;
                _CurrentStatus = StartChild();
                if (_IsEmbedded)
                {
                    return _CurrentStatus;
                }
            }

            //children evaluation
            if (_IsEmbedded)
            {
                _CurrentStatus = OnChildResult(_CurrentStatus == TaskStatus.Success);
            }
            else
            {
                if (this is Selector selector)
                {
                    selector.TrySelectFirstRunnable();
                }

                if (_WireState != null)
                {
                    while (_WireState.HasFrames)
                    {
                        _CurrentStatus = _WireState.Tick();
                        if (_CurrentStatus == TaskStatus.Running)
                        {
                            break;
                        }

                        _CurrentStatus = OnChildResult(_CurrentStatus == TaskStatus.Success);
                        if (_CurrentStatus != TaskStatus.Running)
                            break;
                    }
                }
            }

            return _CurrentStatus;
        }

        protected virtual void OnPause(bool pause)
        {
            // The frames of an embedded composite are already paused by the shared runner.
            if (_IsEmbedded)
            {
                return;
            }

            if (_WireState != null)
            {
                _WireState.SetPaused(pause);
            }
        }

        void IPauseReceiver.OnPause(bool pause)
        {
            OnPause(pause);
        }
    }
}
