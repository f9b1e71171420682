/*
 * Shows a function start node with its execute port as the footer and its parameters as a
 * reorderable port list. Each row can be dragged out of the list. The drag carries a blackboard
 * payload with the row's unique id and data type, marked as a function parameter from the root
 * blackboard. Rows can also be pinged and framed in the graph by id.
 */
using System;
using System.Linq;
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.UIElements;

namespace LogicToolkit.Editors {

    [CustomNodeEditor(typeof(FunctionStartNode))]
    partial class FunctionStartNodeEditor : NodeEditor {

        PropertyDrawers.PortListView portList;

        protected override void OnSetupElement() {

            base.OnSetupElement();

            SerializedProperty idProperty = NodeProperty.FindPropertyRelative(FunctionStartNode.GetExecuteFieldName());
            PortField portField = new PortField(idProperty);
            GetNodeView().SetFooter(portField);

        }

        public override VisualElement CreateElement() {

            SerializedProperty dataPortsProperty = NodeProperty.FindPropertyRelative(nameof(FunctionStartNode._Parameters));
            SerializedProperty dataPortsListProperty = dataPortsProperty.FindPropertyRelative(Internal.IdentifiedList<UniqueId, Core.OutputDataVariable>.Label());

            portList = new PropertyDrawers.PortListView(dataPortsListProperty);
            ListView listView = portList.listView;
            listView.reorderMode = ListViewReorderMode.Simple;
            // Every row may start a drag.
            listView.canStartDrag += args => true;
            listView.setupDragAndDrop += args => {
                // The first selected id is used as the index into the list's drawers;
                // FirstOrDefault gives 0 when nothing is selected.
                int index = args.selectedIds.FirstOrDefault();
                PropertyDrawers.TypedPortDrawer drawer = portList.GetItems()[index];
                StartDragArgs dragArgs = args.startDragArgs;
                UnityEngine.Object target = drawer.Property.serializedObject.targetObject;
                UniqueId id = drawer.GetUniqueId();
                Type dataType = drawer.TypedConnector().DataType;
                // Fills dragArgs in place through ref, and the method returns it as the drag to
                // start.
                App.Blackboard.Data.DragPayload.Create(ref dragArgs, target, VariableSource.FunctionParameter, BlackboardSource.Root, id, -2L, dataType);
                return dragArgs;
            };
            listView.RegisterCallback<MouseCaptureEvent>(evt => {
                BaseListView draggedListView = Controls.DragDropHelper.GetDraggedListView();
                IEventHandler capturingElement = (evt.target as VisualElement).panel.GetCapturingElement(PointerId.mousePointerId);
                // Capture is released only when this list started the current drag and still holds
                // the mouse, which leaves captures held by other lists alone.
                if (listView == draggedListView && listView == capturingElement) {
                    listView.ReleaseMouse();
                }
            });

            return portList;

        }

        /// <summary>
        /// Pings the label of the row for id and frames it in the graph view, only when that row
        /// exists.
        /// </summary>
        internal void RemoveElementFor(UniqueId id) {
            VisualElement field = portList.ShowLabelForItem(id);
            if (field != null) {
                GraphEditor.GetGraphView().FrameElement(field);
            }
        }

    }

}
