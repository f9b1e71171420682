/*
 * Single-child composite that runs the subtree on the wire connected to its Execute port and stops
 * that wire on deactivation.
 */
using System;
using Internal;
using UnityEngine;
using UnityEngine.Serialization;

namespace LogicToolkit.BehaviorTrees
{
    [Serializable]
    [MenuName("Composites/Behavior Tree Execute")]
    [AssetGuid("")]
    internal class BehaviorTreeExecute : SingleCompositeBase
    {
        [SerializeField]
        [FieldOrder(-1)]
        [InterfaceMarker]
        private OutputBehaviorTreePort _Execute = new OutputBehaviorTreePort();

        /// <summary>
        /// Failure when no wire is connected or the runner refuses the wire, for example because it
        /// isn't Stopped.
        /// </summary>
        protected override TaskStatus StartChild()
        {
            var wire = WireExtensions.GetConnectedWire<BehaviorTreeWire>(_Execute);
            if (wire != null && RunChild(wire))
            {
                return TaskStatus.Running;
            }

            return TaskStatus.Failure;
        }

        /// <summary>
        /// Stopping the wire lets the next activation start it again.
        /// </summary>
        protected override void OnDeactivated()
        {
            base.OnDeactivated();

            var wire = WireExtensions.GetConnectedWire<BehaviorTreeWire>(_Execute);
            if (wire != null)
            {
                wire.Stop();
            }
        }
    }
}
