/*
 * Composite with ordered children. It keeps the index of the current child and starts children one
 * after another through the runner. Subclasses decide whether a child's outcome moves on to the
 * next child or ends the composite.
 */
using UnityEngine;

namespace LogicToolkit.BehaviorTrees
{
    internal abstract class SequenceBase : SingleCompositeBase
    {
        protected int CurrentIndex => _ChildrenToBeExecutedCount;
        protected int ChildCount => _Children.ConnectedWiresCount;

        [SerializeField]
        [FieldOrder(-1)]
        private OutputBehaviorTreePort _Children = new OutputBehaviorTreePort();

        /// <summary>
        /// Index of the child being run; it equals ChildCount once every child has been tried.
        /// </summary>
        private int _ChildrenToBeExecutedCount = 0;

        protected abstract bool ShouldAdvance(bool childSucceeded);

        protected BehaviorTreeWire GetChild(int index)
        {
            return _Children.GetConnectedWireAt(index) as BehaviorTreeWire;
        }

        /// <summary>
        /// Restarts from an earlier child. It cancels the current child's frames, then stops the
        /// wires from the current index down to the target to clear their finished states, since
        /// BeginWire only accepts Stopped wires. It then runs the target child.
        /// </summary>
        internal void Advance(int index)
        {
            BehaviorTreeWire currentWire = GetChild(_ChildrenToBeExecutedCount);
            CancelChild(currentWire);

            for (int i = _ChildrenToBeExecutedCount - 1; i >= index; --i)
            {
                BehaviorTreeWire wire = GetChild(i);
                if (wire == null)
                {
                    continue;
                }

                wire.Stop();
            }

            _ChildrenToBeExecutedCount = index;
            BehaviorTreeWire connectedWire = GetChild(_ChildrenToBeExecutedCount);
            if (connectedWire != null)
            {
                RunChild(connectedWire);
            }
        }

        protected override void OnActivated()
        {
            base.OnActivated();

            _ChildrenToBeExecutedCount = 0;
        }

        protected override TaskStatus StartChild()
        {
            if (EvaluateChildren())
            {
                return TaskStatus.Running;
            }

            return TaskStatus.Failure;
        }

        /// <summary>
        /// Starts the first wire from the current index that begins, skipping null wires and wires
        /// that can't begin. Returns false, with the index at ChildCount, when none begin.
        /// </summary>
        private bool EvaluateChildren()
        {
            for (; _ChildrenToBeExecutedCount < ChildCount; ++_ChildrenToBeExecutedCount)
            {
                BehaviorTreeWire wire = GetChild(_ChildrenToBeExecutedCount);
                if (wire == null)
                {
                    continue;
                }

                if (RunChild(wire))
                {
                    return true;
                }
            }

            return false;
        }

        private void DeactivateConnectedWires()
        {
            for (int i = 0; i < ChildCount; ++i)
            {
                BehaviorTreeWire wire = GetChild(i);
                if (wire == null)
                {
                    continue;
                }

                wire.Stop();
            }
        }

        protected override void OnDeactivated()
        {
            base.OnDeactivated();

            DeactivateConnectedWires();
        }

        /// <summary>
        /// Example for a Sequence of three: child 0 succeeds, so the index moves to 1 and child 1
        /// starts, giving Running. When child 2 succeeds there is nothing left to start, so the
        /// result is Success. A failure ends it at once with Failure.
        /// </summary>
        protected override TaskStatus OnChildResult(bool childSucceeded)
        {
            if (ShouldAdvance(childSucceeded))
            {
                ++_ChildrenToBeExecutedCount;
                if (EvaluateChildren())
                {
                    return TaskStatus.Running;
                }
            }

            return childSucceeded ? TaskStatus.Success : TaskStatus.Failure;
        }
    }
}
