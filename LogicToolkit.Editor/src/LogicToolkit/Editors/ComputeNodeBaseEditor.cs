/*
 * Keeps a node view in step with the ComputeNodeBase it edits. The editor subscribes to the node's
 * version notifications while the view is on a panel and unsubscribes on detach. Attaching and
 * play-mode changes re-read the managed reference, because the instance behind the property can
 * change. Each version notification forces the view to redraw.
 */
using Controls;
using LogicToolkit.Editors.Extensions;
using PropertyDrawers;
using UnityEditor;
using UnityEngine.UIElements;

namespace LogicToolkit.Editors
{
    [CustomNodeEditor(typeof(ComputeNodeBase), true)]
    class ComputeNodeBaseEditor : NodeEditor
    {
        /// <summary>
        /// Holds the lastComputedFrame seen at the last redraw. The value -1 means none, so any
        /// non-negative frame counts as new.
        /// </summary>
        int oldVersion = -1;
        ComputeNodeBase computeNode;

        protected override void OnSetupElement()
        {
            base.OnSetupElement();

            GetNodeView().RegisterCallback<AttachToPanelEvent>(OnAttachChanged);
            GetNodeView().RegisterCallback<DetachFromPanelEvent>(OnAttachChanged);
            GetNodeView().AddManipulator(new PlayModeListener(OnAttachChanged));

            UpdateComputeNode();
        }

        void OnAttachChanged(AttachToPanelEvent _ignored)
        {
            UpdateComputeNode();
        }

        void OnAttachChanged(DetachFromPanelEvent _ignored)
        {
            DetachComputeNode();
        }

        void OnAttachChanged(PlayModeStateChange _ignored)
        {
            UpdateComputeNode();
        }

        void UpdateComputeNode()
        {
            var newComputeNode = NodeProperty.managedReferenceValue as ComputeNodeBase;
            // The same instance is already subscribed, so returning here avoids a second
            // subscription.
            if (computeNode == newComputeNode)
                return;

            DetachComputeNode();

            computeNode = newComputeNode;
            if (computeNode != null)
            {
                ComputeNodeEventBinder.Subscribe(computeNode, OnVersionChanged);

                // A negative frame is treated as never computed. A frame that differs from
                // oldVersion means the node ran while unsubscribed, so the view refreshes at once.
                // Example: with oldVersion -1 and lastComputedFrame 12, the view refreshes and
                // oldVersion becomes 12.
                if (computeNode.lastComputedFrame >= 0 &&
                    computeNode.lastComputedFrame != oldVersion)
                {
                    OnVersionChanged();
                }
            }
        }

        void DetachComputeNode()
        {
            if (computeNode != null)
            {
                ComputeNodeEventBinder.Unsubscribe(computeNode, OnVersionChanged);
                computeNode = null;
                // Resetting this makes the next attached node compare against -1 rather than a
                // stale frame.
                oldVersion = -1;
            }
        }

        void OnVersionChanged()
        {
            // The frame is recorded before redrawing, so UpdateComputeNode skips a repeat refresh
            // for the same frame.
            oldVersion = computeNode.lastComputedFrame;

            // Apparently no API for updating everything, so we do this hack
            GetNodeView().SetSelected(true);
            GetNodeView().SetSelected(false);
        }
    }
}
