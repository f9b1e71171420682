/*
 * Shows a serialized array or list field as a list view headed by a label that accepts wires
 * dropped from graph ports. Bind stores the property and works out the element type. The label's
 * filter asks a PortFieldAssignor whether the dragged port fits that element type. Its drop
 * handler appends a new array element and assigns the port into it. Bind has to run before any
 * drop, because both handlers read bindingProperty and elementType.
 */
using UnityEngine;
using UnityEngine.UIElements;
using UnityEditor.UIElements;
using System;
using System.Linq;
using Localization;
using LogicToolkit;
using LogicToolkit.Editors;
using LogicToolkit.UnityEditorBridge;
using Reflection;

namespace Metadata
{
    class PortListView : UnityEngine.UIElements.ListView
    {
        readonly PortDropLabel portLabel;
        UnityEditor.SerializedProperty bindingProperty;
        public string PickerText { get => portLabel.text; set => portLabel.text = value; }
        public string PickerTooltip { get => portLabel.tooltip; set => portLabel.tooltip = value; }
        Type elementType;

        public static readonly string ElementLabel = StringTable.GetString242();

        public PortListView()
        {
            showBorder = true;
            showAddRemoveFooter = true;
            showBoundCollectionSize = true;
            showFoldoutHeader = true;
            virtualizationMethod = CollectionVirtualizationMethod.DynamicHeight;
            showAlternatingRowBackgrounds = AlternatingRowBackground.None;
            style.maxHeight = StyleKeyword.Auto;

            portLabel = new PortDropLabel()
            {
                style = { marginLeft = 3, marginTop = 1, marginBottom = 3 },
            };
            portLabel.AddCanDropFilter(DraggingEnter);
            portLabel.AddDropHandler(DraggingUpdate);
            hierarchy.Insert(0, portLabel);

            // The foldout exists only because showFoldoutHeader is set above. Its children are
            // moved up into the list's own hierarchy and the foldout is removed, so the content
            // sits under the label inserted at index 0 with no collapsible header. If that flag
            // were false, the query would return null and the loop would throw.
            var foldout = this.Q<UnityEngine.UIElements.Foldout>(null, UnityEngine.UIElements.BaseListView.foldoutHeaderUssClassName);
            foreach (var child in foldout.contentContainer.Children().ToList())
            {
                this.hierarchy.Add(child);
            }
            foldout.RemoveFromHierarchy();
        }

        bool DraggingEnter(PortField draggedPortViewer, PortType portType)
        {
            var gidassignor = new PortFieldAssignor { PortField = draggedPortViewer, PortType = portType };

            // A port is accepted only when the assignor finds a field on the element type that can
            // take it.
            if (gidassignor.HasAssignableField(elementType, null))
                return true;
            return false;
        }

        void DraggingUpdate(PortField draggedPortViewer, PortType portType)
        {
            var graphView = this.GetFirstOfType<GraphView>();
            if (graphView == null)
                return;

            var serializedObject = bindingProperty.serializedObject;
            serializedObject.Update();
            // The enlarged size is applied before the element is fetched, so the old size is a
            // valid index; for example, size 3 yields index 3 in a four-element array.
            var arrIndex = bindingProperty.arraySize++;
            serializedObject.ApplyModifiedProperties();
            var arrProperty = bindingProperty.GetArrayElementAtIndex(arrIndex);

            var srcPos = graphView.ResolvePortAnchor(draggedPortViewer);
            var labelPosition = graphView.LocalToContent(portLabel.parent, portLabel.layout);
            Vector2 dstPos;
            // The convert node goes halfway between the dragged port's anchor and the label edge
            // facing it: the right edge for an input, otherwise the left. For example, anchor
            // (100, 50) and edge (300, 150) give (200, 100).
            if (portType == PortType.Input)
                dstPos = new UnityEngine.Vector2(labelPosition.xMax, labelPosition.center.y);
            else
                dstPos = new UnityEngine.Vector2(labelPosition.xMin, labelPosition.center.y);
            var convertNodePos = (srcPos + dstPos) * 0.5f;
            var fassignor = new PortFieldAssignor
            {
                PortField = draggedPortViewer,
                PortType = portType,
                GraphEditor = graphView.GetGraphEditor(),
                ConvertNodePos = convertNodePos
            };
            fassignor.Assign(elementType, arrProperty, true, null);
            serializedObject.ApplyModifiedProperties();
            // Rebuild redraws the rows so that the appended element appears.
            Rebuild();
        }

        public void Bind(UnityEditor.SerializedProperty property)
        {
            bindingProperty = property;
            this.BindProperty(bindingProperty);
            ScriptAttributeUtilityBridge.GetFieldInfoFromProperty(property, out Type fieldType);
            // The same element type is handed to the label, so its GetDropValueType starts its
            // search from it.
            elementType = TypeUtility.GetArrayOrListElementType(fieldType);
            portLabel.fieldType = elementType;
        }
    }
}
