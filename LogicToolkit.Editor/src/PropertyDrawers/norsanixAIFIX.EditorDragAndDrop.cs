using System;
using UnityEditor;
using UnityEngine.UIElements;
using Metadata;
using ComponentTypes;

namespace PropertyDrawers
{
    internal class DragDropContext : DragDataHelper<DragDropContext>
    {
        public Core.IControllerHost Asset { get; private set; }
        public Internal.OwnerIdKey Target { get; private set; }

        public static void SetData(Core.IControllerHost asset, Internal.OwnerIdKey target)
        {
            // Uses one shared instance, so a new drag overwrites the previous drag's asset and
            // target.
            DragDropContext context = SingletonBase<DragDropContext>.Instance();
            context.Asset = asset;
            context.Target = target;
            DragDataHelper<DragDropContext>.SetDragData(context);
        }
    }

    internal class DropTargetManipulator : Manipulator
    {
		  private Action onDragEnter;
		  private Action onDragLeave;
		  private Action onDragComplete;
		  private DragDropContext dragAndDrop;
        private Action<DragPerformEvent, DragDropContext> onDragPerform;

        public Func<DragDropContext, bool> acceptFilter;

        public DropTargetManipulator(Action<DragPerformEvent, DragDropContext> dragPerformCallback)
        {
            this.onDragPerform = dragPerformCallback;
        }

        protected override void RegisterCallbacksOnTarget()
        {
            target.RegisterCallback<DragEnterEvent>(OnDragEvent);
            target.RegisterCallback<DragUpdatedEvent>(OnDragEvent);
            target.RegisterCallback<DragPerformEvent>(OnDragEvent);
            target.RegisterCallback<DragLeaveEvent>(OnDragEvent);
            target.RegisterCallback<DragExitedEvent>(OnDragEvent);
        }

        /// <summary>
        /// Registers <paramref name="callback"/> so it will be invoked when drag enters.
        /// </summary>
        public void AddEnterHandler(Action callback)
        {
            onDragEnter += callback;
        }

        /// <summary>
        /// Unregisters <paramref name="callback"/> so it can't be invoked when drag enters.
        /// </summary>
        public void RemoveEnterHandler(Action callback)
        {
            onDragEnter -= callback;
        }

        /// <summary>
        /// Registers <paramref name="callback"/> so it will be invoked when drag leaves.
        /// </summary>
        public void AddLeaveHandler(Action callback)
        {
            onDragLeave += callback;
        }

        /// <summary>
        /// Unregisters <paramref name="callback"/> so it won't be invoked when drag leaves.
        /// </summary>
        public void RemoveLeaveHandler(Action callback)
        {
            onDragLeave -= callback;
        }

        /// <summary>
        /// Registers <paramref name="callback"/> so it will be invoked when drag completes (no matter the reason).
        /// </summary>
        public void AddExitHandler(Action callback)
        {
            onDragComplete += callback;
        }

        /// <summary>
        /// Unregisters <paramref name="callback"/> so it won't be invoked when drag completes (no matter the reason).
        /// </summary>
        public void RemoveExitHandler(Action callback)
        {
            onDragComplete -= callback;
        }

        protected override void UnregisterCallbacksFromTarget()
        {
            target.UnregisterCallback<DragEnterEvent>(OnDragEvent);
            target.UnregisterCallback<DragUpdatedEvent>(OnDragEvent);
            target.UnregisterCallback<DragPerformEvent>(OnDragEvent);
            target.UnregisterCallback<DragLeaveEvent>(OnDragEvent);
            target.UnregisterCallback<DragExitedEvent>(OnDragEvent);
        }

        private void OnDragEvent(DragEnterEvent evt)
        {
            // Cleared on every enter, so data left from an earlier drag cannot leak into this one
            // when the current drag carries none.
            dragAndDrop = null;

            var dragData = DragDataHelper<DragDropContext>.GetDragData();
            if (dragData == null)
                return;

            dragAndDrop = dragData;
            onDragEnter?.Invoke();
        }

        /// <summary>
        /// Handles both updated and perform events; it ignores drags that did not enter with this
        /// context, events aimed at child elements, and data rejected by the filter.
        /// </summary>
        private void OnDragEvent(IDragAndDropEvent evt)
        {
            if (dragAndDrop == null)
                return;

            var eventBase = evt as EventBase;
            if (eventBase.target != target)
                return;

            if (acceptFilter != null && acceptFilter(dragAndDrop) == false)
                return;

            var dragPerformEvt = evt as DragPerformEvent;
            if (dragPerformEvt != null)
            {
                // Calls callback that will invoke the callbacks registered for event.
                onDragPerform?.Invoke(dragPerformEvt, dragAndDrop);
                // The drag is accepted only after the perform callback has run.
                DragAndDrop.AcceptDrag();
            }
            else
            {
                // Setting the visual mode on updates tells the editor this element accepts the
                // drop.
                DragAndDrop.visualMode = DragAndDropVisualMode.Generic;
            }

            // Propagation is stopped so parent drop targets do not handle the same drag as well.
            eventBase.StopPropagation();
        }

        private void OnDragEvent(DragLeaveEvent evt)
        {
            if (dragAndDrop == null)
                return;

            onDragLeave?.Invoke();
        }

        /// <summary>
        /// Fires whenever a tracked drag ends, whether or not it was dropped here.
        /// </summary>
        private void OnDragEvent(DragExitedEvent evt)
        {
            if (dragAndDrop == null)
                return;

            onDragComplete?.Invoke();
        }
    }
}
