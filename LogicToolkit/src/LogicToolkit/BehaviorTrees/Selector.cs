/*
 * Tries children in order until one succeeds. It can jump back to an earlier, higher-priority
 * child when that child's decorators request a lower-priority abort.
 */
using System;
using Internal;
using UnityEngine;

namespace LogicToolkit.BehaviorTrees
{
    [Serializable]
    [MenuName("Composites/Selector")]
    [AssetGuid("")]
    internal class Selector : SequenceBase
    {
        protected override bool ShouldAdvance(bool childSucceeded)
        {
            return !childSucceeded;
        }

        /// <summary>
        /// Checks the children before the current one, first to last. The first whose node reports
        /// a lower-priority decorator abort becomes current through Advance, which cancels the
        /// running child and restarts from there. Returns true only when it switched.
        /// </summary>
        internal bool TrySelectFirstRunnable()
        {
            for (int i = 0; i < CurrentIndex; ++i)
            {
                BehaviorTreeWire wire = GetChild(i);
                if (wire == null)
                {
                    continue;
                }

                if (CheckConnectedWire(wire))
                {
                    Advance(i);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True only when the wire leads to a behavior tree node whose decorator check reports an
        /// abort.
        /// </summary>
        private bool CheckConnectedWire(BehaviorTreeWire wire)
        {
            PortBase outputPort = wire.InputPort as PortBase;
            if (outputPort == null)
            {
                return false;
            }

            var outputNode = outputPort.Node as BehaviorTreeNode;
            if (outputNode != null)
            {
                using (PooledScope<Node>.Acquire(outputNode))
                {
                    if (outputNode.CheckDecoratorAborts(AbortFlags.LowerPriority, out bool higherNodeFinishedExecuting))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Earlier children aren't running, but TrySelectFirstRunnable still checks their
        /// decorators, so those decorators are paused too.
        /// </summary>
        protected override void OnPause(bool pause)
        {
            for (int i = 0; i < CurrentIndex; ++i)
            {
                BehaviorTreeWire wire = GetChild(i);
                if (wire == null)
                {
                    continue;
                }

                var childNode = (wire.InputPort as PortBase)?.Node as BehaviorTreeNode;
                if (childNode != null)
                {
                    childNode.PauseDecorators(pause);
                }
            }

            base.OnPause(pause);
        }
    }
}
