/*
 * Lets a graph editor element accept drags of variable payloads that belong to the asset it is
 * showing. Drag-enter checks the payload once and caches it, and the update, perform, leave and
 * exit handlers only act while that cache is set. The graph editor can be given to the
 * constructor, or it is looked up from the nearest ancestor GraphView when the element is attached
 * to a panel. A successful drop goes to the caller's handler together with the cached payload, and
 * the three events let owners react to acceptance, leaving and the end of the drag.
 */
using App.Blackboard.Data;
using LogicToolkit;
using LogicToolkit.Editors;
using UnityEngine.UIElements;
using UnityEditor;
using System;

namespace Metadata
{
    using DragPerformEventHandler = Action<DragPerformEvent, DragPayload>;

    internal class DragDropManipulator : Manipulator
    {
        /// <summary>
        /// Needed to reach the edited asset; if it stays null, the ownership check in the
        /// drag-enter handler rejects every payload.
        /// </summary>
        private GraphEditor m_View;
        /// <summary>
        /// Payload accepted by the last drag-enter, or null; the other drag handlers do nothing
        /// while this is null.
        /// </summary>
        private DragPayload m_DraggedElement;

        public event Action DragAccepted;
        public event Action DragLeft;
        public event Action DragExited;

        private DragPerformEventHandler m_PerformHandler;

        /// <summary>
        /// Optional filter on the payload's value type; null accepts any type.
        /// </summary>
        public Type acceptedType;

        public DragDropManipulator(GraphEditor view, DragPerformEventHandler performHandler)
        {
            m_View = view;
            m_PerformHandler = performHandler;
        }

        protected override void RegisterCallbacksOnTarget()
        {
            // Without a view, it is resolved lazily once the target joins a panel and its
            // GraphView ancestor exists.
            if (m_View == null)
            {
                target.RegisterCallback<AttachToPanelEvent>(OnAttachToPanel);
            }

            // Overload resolution binds the DragEnterEvent-specific OnDrop here, while the next
            // two registrations fall back to the IDragAndDropEvent overload.
            target.RegisterCallback<DragEnterEvent>(OnDrop);
            target.RegisterCallback<DragUpdatedEvent>(OnDrop);
            target.RegisterCallback<DragPerformEvent>(OnDrop);
            target.RegisterCallback<DragLeaveEvent>(OnDragLeave);
            target.RegisterCallback<DragExitedEvent>(OnDragExited);
        }

        protected override void UnregisterCallbacksFromTarget()
        {
            target.UnregisterCallback<AttachToPanelEvent>(OnAttachToPanel);
            target.UnregisterCallback<DragEnterEvent>(OnDrop);
            target.UnregisterCallback<DragUpdatedEvent>(OnDrop);
            target.UnregisterCallback<DragPerformEvent>(OnDrop);
            target.UnregisterCallback<DragLeaveEvent>(OnDragLeave);
            target.UnregisterCallback<DragExitedEvent>(OnDragExited);
        }

        private void OnAttachToPanel(AttachToPanelEvent evt)
        {
            var graphView = base.target.GetFirstOfType<GraphView>();
            m_View = graphView?.GetGraphEditor();

            // One-shot: the view is only resolved on the first attach.
            target.UnregisterCallback<AttachToPanelEvent>(OnAttachToPanel);
        }


        private void OnDrop(DragEnterEvent evt)
        {
            // Clears any payload from an earlier drag so a rejected enter leaves the manipulator
            // inactive.
            m_DraggedElement = null;

            var draggedElement = DragDataHelper<DragPayload>.GetDragData();
            if (draggedElement == null)
            {
                return;
            }

            var source = draggedElement.GetVariableSource();
            var blackboardSource = draggedElement.GetBlackboardSource();
            var uniqueId = draggedElement.GetId();
            var dragObject = draggedElement.GetObject();
            var dashboardObject = m_View?.GetGraphProperty().serializedObject.targetObject;

            // A blackboard reached through a data link names the linked blackboard asset, not the
            // graph asset, so it is remapped to the host when the link for this id points at that
            // same asset.
            if (source == VariableSource.Blackboard && blackboardSource == BlackboardSource.DataLink)
            {
                if (dashboardObject is Core.IControllerHost graphAsset)
                {
                    var link = graphAsset.LogicController.BlackboardDataLink;
                    if (link.TryGet(uniqueId, out var dataLink))
                    {
                        if (dataLink.BlackboardAsset == dragObject)
                        {
                            dragObject = dashboardObject;
                        }
                    }
                }
            }

            // Only payloads whose object is the asset behind this graph are accepted; with no view
            // the comparison target is null and any non-null object fails.
            if (dragObject == null || dragObject != dashboardObject)
            {
                return;
            }

            m_DraggedElement = draggedElement;
            DragAccepted?.Invoke();
        }

        private void OnDrop(IDragAndDropEvent evt)
        {
            if (m_DraggedElement == null)
            {
                return;
            }


            var blackboard = (evt as EventBase);
            var dropTarget = blackboard.target;

            // Ignores events aimed at child elements, so only drops directly on the target are
            // handled.
            if (dropTarget != target)
            {
                return;
            }

            if (evt is DragPerformEvent performEvent)
            {
                m_PerformHandler?.Invoke(performEvent, m_DraggedElement);
                // The handler runs before AcceptDrag, so it sees the drop before the drag is
                // marked accepted.
                DragAndDrop.AcceptDrag();
            }
            else
            {
                // For example, with acceptedType set to object every value type passes, while a
                // payload whose value type is not assignable leaves the visual mode unchanged.
                var acceptable = (acceptedType == null || acceptedType.IsAssignableFrom(m_DraggedElement.GetValueType()));

                if (acceptable)
                {
                    DragAndDrop.visualMode = DragAndDropVisualMode.Generic;
                }
            }

            // Stops propagation for any matching event, accepted or not, so ancestors never handle
            // the same drag.
            blackboard.StopPropagation();
        }

        private void OnDragLeave(DragLeaveEvent evt)
        {
            if (m_DraggedElement == null)
            {
                return;
            }

            DragLeft?.Invoke();
        }

        private void OnDragExited(DragExitedEvent evt)
        {
            if (m_DraggedElement == null)
            {
                return;
            }

            DragExited?.Invoke();
        }
    }
}
