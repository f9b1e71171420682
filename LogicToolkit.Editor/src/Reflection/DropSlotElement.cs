/*
 * Turns one insertion slot in a node's component list into a drop target and a hover toolbar. A
 * drop can come from a dragged component (a PendingJob), a project object such as a script or
 * asset, a variable, a function, an event, or a port wire. Each source either inserts, moves or
 * copies a component at SlotIndex directly, or opens the list's create menu with an assignor
 * object describing what was dropped. The Hovered flag is shared by all of these paths for the
 * highlight. The toolbar is lent to the enclosing node's outline while the mouse is over the slot.
 */
using System;
using System.Collections.Generic;
using App.Blackboard.Data;
using Controls;
using Localization;
using LogicToolkit;
using LogicToolkit.Editors;
using Metadata;
using PropertyDrawers;
using UnityEditor;
using UnityEngine;
using UnityEngine.Pool;
using UnityEngine.UIElements;
using Object = UnityEngine.Object;

namespace Reflection
{
    /// <summary>
    /// Serves both as a UI Toolkit element and as a port position provider, so wire drags from
    /// ports can end on it just like drag-and-drop operations.
    /// </summary>
    internal class DropSlotElement : VisualElement, IPortPositionProvider
    {
        /// <summary>
        /// RootClass is added to every instance in the constructor; RemoveButtonClass is put on the
        /// paste button.
        /// </summary>
        public static readonly string RootClass = StringTable.GetString584();
        public static readonly string RemoveButtonClass = StringTable.GetString585();

        /// <summary>
        /// Position in the component list at which anything dropped or created here is inserted. It
        /// is passed to every create, paste and move call. It is not assigned anywhere in this
        /// class, so the owner must set it.
        /// </summary>
        public int SlotIndex;

        /// <summary>
        /// Both flags start as active and not hovered in the constructor, and only change through
        /// their properties so the USS classes stay in step with them.
        /// </summary>
        private bool active;
        private bool hovered;

        /// <summary>
        /// Stays null until the element is attached under a NodeElement. The toolbar, component
        /// drops, function drops and event drops all read it, so they need the slot to be attached
        /// to a node first.
        /// </summary>
        private NodeElement nodeElement;
        private NodeComponentList componentList;

        private VisualElement toolbar;
        private VisualElement addButton;
        private VisualElement pasteButton;

        public bool Active
        {
            get
            {
                return active;
            }
            set
            {
                // Returning early on an unchanged value avoids toggling the class list again for
                // no effect.
                if (active == value)
                {
                    return;
                }

                active = value;
                // The class is switched on when the slot becomes inactive, which is the inverse of
                // the flag.
                EnableInClassList(StringTable.GetString580(), !active);
            }
        }

        public bool Hovered
        {
            get
            {
                return hovered;
            }
            set
            {
                if (hovered == value)
                {
                    return;
                }

                hovered = value;
                // Unlike Active, this class follows the flag directly, so it is present only while
                // something is being dragged over the slot.
                EnableInClassList(StringTable.GetString581(), hovered);
            }
        }

        public DropSlotElement(NodeComponentList a)
        {
            active = true;
            hovered = false;

            this.componentList = a;
            AddToClassList(RootClass);

            // Attach and detach keep nodeElement resolved and make sure the toolbar never outlives
            // the slot's time on a panel.
            RegisterCallback<AttachToPanelEvent>(this.OnAttachToPanel);
            RegisterCallback<DetachFromPanelEvent>(this.OnDetachFromPanel);

            // These raw drag callbacks handle component and project-object drags. Variables,
            // functions and events are handled by the manipulators added below.
            RegisterCallback<DragEnterEvent>(this.OnDragEnter);
            RegisterCallback<DragUpdatedEvent>(this.OnDragUpdated);
            RegisterCallback<DragPerformEvent>(this.OnDragPerform);
            RegisterCallback<DragLeaveEvent>(this.OnDragLeave);
            RegisterCallback<DragExitedEvent>(this.OnDragExited);

            // The toolbar is not a child of this element. It is absolutely positioned and later
            // added to the node's outline, so it can sit outside the slot's own bounds.
            toolbar = new VisualElement()
            {
                style =
                {
                    position = Position.Absolute,
                    flexDirection = FlexDirection.Row
                }
            };
            toolbar.RegisterCallback<MouseLeaveEvent>(OnToolbarMouseLeave);
            // Keeps the toolbar's centre pinned to this slot's bottom centre, so it stays attached
            // to the slot even though it lives in another parent.
            toolbar.AddManipulator(new AnchoredPositionManipulator(SpriteAlignment.Center, this, SpriteAlignment.BottomCenter, default));

            addButton = new VisualElement() {tooltip = L10n.Tr(StringTable.GetString582())};
            addButton.AddToClassList(Button.ussClassName);
            addButton.AddToClassList(StyleSheetLoader.ContainerUssClass);
            addButton.AddToClassList(StringTable.GetString42());
            addButton.RegisterCallback<MouseDownEvent>(this.OnAddButtonMouseDown);
            addButton.Add(new TextElement());
            toolbar.Add(addButton);

            pasteButton = new VisualElement() {tooltip = L10n.Tr(StringTable.GetString583())};
            pasteButton.AddToClassList(Button.ussClassName);
            pasteButton.AddToClassList(StyleSheetLoader.ContainerUssClass);
            pasteButton.AddToClassList(StyleSheetLoader.ButtonVariantThreeUssClass);
            pasteButton.AddToClassList(RemoveButtonClass);
            pasteButton.RegisterCallback<MouseDownEvent>(OnPasteButtonMouseDown);
            pasteButton.Add(new TextElement());
            toolbar.Add(pasteButton);

            RegisterCallback<MouseEnterEvent>(this.OnMouseEnter);
            RegisterCallback<MouseLeaveEvent>(this.OnMouseLeave);

            var variableDragger = new DragDropManipulator(null, this.OnVariableDrop);
            variableDragger.DragAccepted += OnVariableDragEnter;
            variableDragger.DragLeft += OnVariableDragLeave;
            variableDragger.DragExited += OnVariableDragExited;
            this.AddManipulator(variableDragger);

            var functionDragger = new Metadata.DropTargetManipulator(this.OnFunctionDrop);
            functionDragger.Entered += OnFunctionDragEnter;
            functionDragger.Left += OnFunctionDragLeave;
            functionDragger.Exited += OnFunctionDragExited;
            this.AddManipulator(functionDragger);

            // The event manipulator is added only when the list's filter accepts at least one of
            // the two event component types; otherwise event drags find no handler here.
            if (componentList.ComponentFilter.IsSupported(typeof(InvokeEventAction)) ||
                componentList.ComponentFilter.IsSupported(typeof(ReceiveEventComponent)))
            {
                var eventDragger = new PropertyDrawers.DropTargetManipulator(this.OnEventDrop);
                eventDragger.AddEnterHandler(OnEventDragEnter);
                eventDragger.AddLeaveHandler(OnEventDragLeave);
                eventDragger.AddExitHandler(OnEventDragExited);
                this.AddManipulator(eventDragger);
            }
        }

        private void ShowToolbar()
        {
            // The paste button is shown only when the list reports something pasteable, and the
            // add button gets the variant class only in that case, so its styling changes when it
            // is no longer alone.
            if (componentList.CanPasteComponent())
            {
                pasteButton.style.display = DisplayStyle.Flex;
                addButton.EnableInClassList(StyleSheetLoader.ButtonVariantOneUssClass, true);
            }
            else
            {
                pasteButton.style.display = DisplayStyle.None;
                addButton.EnableInClassList(StyleSheetLoader.ButtonVariantOneUssClass, false);
            }

            // Adding an element to a new parent removes it from its old one, so calling this again
            // just moves the same toolbar.
            nodeElement.GetOutline().Add(toolbar);
        }

        private void OnMouseEnter(MouseEnterEvent a)
        {
            // The toolbar is not shown while any element holds the mouse capture, for example
            // during a wire or node drag.
            if (panel.GetCapturingElement(PointerId.mousePointerId) != null)
            {
                return;
            }

            // While a drag is hovering, the drag highlight takes priority over the toolbar.
            if (Hovered)
            {
                return;
            }

            ShowToolbar();
        }

        private void OnMouseLeave(MouseLeaveEvent a)
        {
            // Leaving the slot onto the toolbar, or onto one of its buttons, must keep the toolbar
            // open; otherwise the buttons could never be reached.
            var mouseOverVe = panel.Pick(a.mousePosition);
            if (toolbar == mouseOverVe || toolbar.Contains(mouseOverVe))
            {
                return;
            }

            toolbar.RemoveFromHierarchy();
        }

        private void OnAddButtonMouseDown(MouseDownEvent a)
        {
            // Stopping propagation keeps the mouse down from reaching the node underneath, which
            // could select or drag it.
            componentList.ShowCreateMenu(worldBound, SlotIndex, null, MenuNameType.Ajustment, null);
            a.StopPropagation();
        }

        private void OnPasteButtonMouseDown(MouseDownEvent a)
        {
            componentList.PasteComponent(SlotIndex);

            a.StopPropagation();
        }

        private void OnToolbarMouseLeave(MouseLeaveEvent a)
        {
            // Only an exact pick of this slot keeps the toolbar; moving from the toolbar to any
            // other element, including a child of this slot, removes it.
            var mouseOverVe = panel.Pick(a.mousePosition);
            if (this == mouseOverVe)
            {
                return;
            }

            toolbar.RemoveFromHierarchy();
        }

        private void OnAttachToPanel(AttachToPanelEvent a)
        {
            nodeElement = GetFirstAncestorOfType<NodeElement>();
        }

        private void OnDetachFromPanel(DetachFromPanelEvent a)
        {
            // The toolbar lives in the node outline, so it has to be removed explicitly, or it
            // would stay visible after the slot is gone.
            toolbar.RemoveFromHierarchy();
        }

        private void OnDragEnter(DragEnterEvent a)
        {
            // The highlight is set only when there is either a dragged component or at least one
            // dragged Unity object; other drags are ignored here.
            var data = DragDataHelper<PendingJob>.GetDragData();
            if (data == null)
            {
                if (DragAndDrop.objectReferences == null || DragAndDrop.objectReferences.Length == 0)
                {
                    return;
                }
            }

            toolbar.RemoveFromHierarchy();
            Hovered = true;
        }

        private void OnDragUpdated(DragUpdatedEvent a)
        {
            var data = DragDataHelper<PendingJob>.GetDragData();
            if (data != null)
            {
                var dragPort = data.Node;

                if (componentList.CanAddType(dragPort.EditorProxy.ReferenceType))
                {
                    // Holding the action key copies. Without it, a move is offered only if the
                    // dragged component has a slot index of zero or more; a negative slot is
                    // rejected.
                    DragAndDrop.visualMode = a.actionKey ? DragAndDropVisualMode.Copy :
                        data.Slot >= 0 ? DragAndDropVisualMode.Move : DragAndDropVisualMode.Rejected;
                }
                else
                {
                    DragAndDrop.visualMode = DragAndDropVisualMode.Rejected;
                }
            }
            else
            {
                // Without component data or objects there is nothing to judge, so the visual mode
                // is left unchanged and the event keeps propagating.
                if (DragAndDrop.objectReferences == null || DragAndDrop.objectReferences.Length == 0)
                {
                    return;
                }

                var obj = DragAndDrop.objectReferences[0];
                // Objects outside the list's scene are skipped without setting a mode or stopping
                // the event.
                if (!AssetUtility.AreInSameScene(componentList.ComponentsProperty.serializedObject.targetObject, obj))
                {
                    return;
                }

                if (obj is MonoScript script)
                {
                    var type = script.GetClass();
                    if (IsDroppableComponentType(type) && componentList.CanAddType(type))
                    {
                        DragAndDrop.visualMode = DragAndDropVisualMode.Generic;
                    }
                    else
                    {
                        DragAndDrop.visualMode = DragAndDropVisualMode.Rejected;
                    }
                }
                else
                {
                    // Any non-script object is shown as accepted here; what it becomes is decided
                    // later through the create menu.
                    DragAndDrop.visualMode = DragAndDropVisualMode.Generic;
                }
            }

            a.StopPropagation();
        }

        private static bool IsDroppableComponentType(Type a)
        {
            // A type qualifies only if it is a concrete NodeComponent. The three variable-related
            // types and anything derived from ExtendedComponent are excluded.
            if (a == null || !typeof(NodeComponent).IsAssignableFrom(a) || a.IsAbstract ||
                a == typeof(SetVariableAction) || a == typeof(GetVariableComputeNode) ||
                a == typeof(ChangeVariableEvent) || typeof(ExtendedComponent).IsAssignableFrom(a))
            {
                return false;
            }

            return true;
        }

        private void OnDragPerform(DragPerformEvent a)
        {
            var data = DragDataHelper<PendingJob>.GetDragData();
            if (data != null)
            {
                var dragPort = data.Node;
                var dragIndex = data.Slot;

                var oldPortRelativeField = dragPort.GetFirstAncestorOfType<NodeComponentList>();
                var newPortRelativeField = componentList;

                var index = this.SlotIndex;

                var graphEditor = this.nodeElement.Canvas;
                var so = graphEditor.GetGraphEditor().GetGraphProperty().serializedObject;

                // A plain drag within the same list is a reorder. Example: dragging slot 1 onto
                // SlotIndex 3 gives index 2, because removing element 1 shifts the later ones
                // down; MoveArrayElement(1, 2) then runs. Dropping onto SlotIndex 1 or 2 lands
                // back on 1, so nothing changes.
                if (!a.actionKey && oldPortRelativeField == newPortRelativeField)
                {
                    if (index > dragIndex)
                    {
                        index--;
                    }

                    if (index == dragIndex)
                    {
                        return;
                    }

                    // Update before editing and ApplyModifiedProperties afterwards bracket the
                    // array change, so it is written back to the graph's serialized object.
                    so.Update();

                    var array = oldPortRelativeField.ComponentsProperty;
                    array.MoveArrayElement(dragIndex, index);

                    so.ApplyModifiedProperties();
                }
                else
                {
                    so.Update();
                    var result = dragPort.ComponentProxy;
                    var needClear = result.IsActive;
                    var needRemove = result.IsLinked;
                    var evt = result.Component;
                    // A plain drag from another list moves the component: insert the same
                    // component here, then delete the source element at its old index.
                    if (!a.actionKey && oldPortRelativeField != null)
                    {
                        newPortRelativeField.InsertComponentSilently(index, evt, needClear, needRemove);

                        var oldArray = oldPortRelativeField.ComponentsProperty;
                        oldArray.DeleteArrayElementAtIndex(dragIndex);
                    }
                    else
                    {
                        // A copy, or a drag with no source list, also brings the wires attached to
                        // the dragged component. These are collected into pooled collections that
                        // are returned when the using blocks end.
                        using (CollectionPool<HashSet<long>, long>.Get(out var snippetNodeIds))
                        {
                            using (CollectionPool<List<SerializedWire>, SerializedWire>.Get(out var ports))
                            {
                                graphEditor.GetGraphEditor().CollectWires(result.Property, ports, snippetNodeIds);
                                var owner = result.Property.serializedObject.targetObject;
                                newPortRelativeField.InsertComponent(index, evt, needClear, needRemove, owner, ports);
                            }
                        }
                    }

                    so.ApplyModifiedProperties();
                }

                Hovered = false;
                DragAndDrop.AcceptDrag();

                a.StopPropagation();
            }
            else
            {
                // Project-object drops are handled here. Unlike the drag-update path, this path
                // does not repeat the same-scene check.
                if (DragAndDrop.objectReferences == null || DragAndDrop.objectReferences.Length == 0)
                {
                    return;
                }

                var obj = DragAndDrop.objectReferences[0];
                if (obj is MonoScript script)
                {
                    var type = script.GetClass();
                    // A suitable script type creates its component straight away with no menu. An
                    // unsuitable type is neither accepted nor stopped.
                    if (IsDroppableComponentType(type) && componentList.CanAddType(type))
                    {
                        componentList.ComponentsProperty.serializedObject.Update();
                        componentList.CreateComponentSlot(type, SlotIndex);
                        componentList.ComponentsProperty.serializedObject.ApplyModifiedProperties();

                        DragAndDrop.AcceptDrag();

                        a.StopPropagation();
                    }
                }
                else if (obj is EventInterfaceAsset asset)
                {
                    var assignor = new EventInterfaceFieldAssignor(asset);
                    // Event assets open the menu with the Unprocessed name type; other objects use
                    // Ajustment and carry the object in an ObjectFieldAssignor.
                    componentList.ShowCreateMenu(worldBound, SlotIndex, assignor, MenuNameType.Unprocessed, null);

                    DragAndDrop.AcceptDrag();

                    a.StopPropagation();
                }
                else
                {
                    var assignor = new ObjectFieldAssignor() {Obj = obj};
                    componentList.ShowCreateMenu(worldBound, SlotIndex, assignor, MenuNameType.Ajustment, null);

                    DragAndDrop.AcceptDrag();

                    a.StopPropagation();
                }
            }
        }

        private void OnDragLeave(DragLeaveEvent a)
        {
            Hovered = false;
        }

        private void OnDragExited(DragExitedEvent a)
        {
            Hovered = false;
        }

        bool IPortPositionProvider.CanDrop(PortWireDragger a)
        {
            // Every wire drag is accepted here, and GetDropValueType returns no type, so the
            // choice of what to create is left to the create menu.
            return true;
        }

        void IPortPositionProvider.OnDragEnter(PortWireDragger a)
        {
            Hovered = true;
        }

        void IPortPositionProvider.OnDrop(Vector2 a, PortWireDragger b)
        {
            {
                var field = b.PortField;
                var portType = b.PortType;
                // Taking the wire hands ownership of it to this drop; it is disposed in OnShowEnd.
                var connector = b.TakeWire();

                var graphEditor = componentList.OwnerEditor.GraphEditor;
                var graphView = graphEditor.GetGraphView();
                var endPoint = graphView.ResolvePortAnchor(field);
                // The slot's world rectangle is converted into graph content space so it can be
                // combined with the port anchor returned by ResolvePortAnchor.
                var connectRect = graphView.WorldToContent(worldBound);
                Vector2 convertStartPoint;
                // An input port wire starts from the slot's right edge and an output wire from its
                // left edge, both at mid height, matching GetPortPosition.
                if (portType == PortType.Input)
                {
                    convertStartPoint = new Vector2(connectRect.xMax, connectRect.center.y);
                }
                else
                {
                    convertStartPoint = new Vector2(connectRect.xMin, connectRect.center.y);
                }

                // A converter node, if one is made, is placed halfway between the slot edge and
                // the port. Example: start (200, 50) and port (100, 30) give (150, 40).
                var assignor = new PortFieldAssignor()
                {
                    PortField = field,
                    PortType = portType,
                    GraphEditor = graphEditor,
                    ConvertNodePos = (convertStartPoint + endPoint) * 0.5f
                };

                void OnShowEnd()
                {
                    ConvertibleTypeRegistry.enabled = true;
                    connector.Dispose();
                }

                // The registry is turned off before the menu opens. OnShowEnd, handed to
                // ShowCreateMenu, turns it back on and releases the taken wire.
                ConvertibleTypeRegistry.enabled = false;

                componentList.ShowCreateMenu(worldBound, SlotIndex, assignor,
                    MenuNameType.Ajustment, OnShowEnd);
            }
        }

        void IPortPositionProvider.OnDragLeave(PortWireDragger a)
        {
            Hovered = false;
        }

        Type IPortPositionProvider.GetDropValueType(PortWireDragger a)
        {
            return null;
        }

        Vector2 IPortPositionProvider.GetPortPosition(Vector2 a, PortType b)
        {
            // Local port point: input wires attach at the right edge and output wires at the left,
            // at half height. For a 120 by 20 layout, an input gives (120, 10) and an output gives
            // (0, 10).
            return new Vector2(b == PortType.Input ? layout.width : 0, layout.height / 2f);
        }

        Vector2 IPortPositionProvider.GetDefaultOffset()
        {
            return PortConnector.RightDirection;
        }

        bool IPortPositionProvider.IsExclusive(PortWireDragger a)
        {
            return false;
        }
        
        bool IPortPositionProvider.TryGetPortColor(PortWireDragger a, out Color b)
        {
            b = Color.white;
            return false;
        }
        
        private void OnVariableDrop(DragPerformEvent a, DragPayload b)
        {
            // The dragged variable is turned into a snapshot assignor, so the menu can make a
            // component bound to that variable.
            var assignor = b.ToSnapshot();
            componentList.ShowCreateMenu(worldBound, SlotIndex, assignor, MenuNameType.DisplayName, null);
        }

        private void OnVariableDragEnter()
        {
            // As with the function and event entries below, the toolbar is hidden so it cannot
            // cover the slot while it shows the drag highlight.
            toolbar.RemoveFromHierarchy();
            Hovered = true;
        }

        private void OnVariableDragLeave()
        {
            Hovered = false;
        }

        private void OnVariableDragExited()
        {
            Hovered = false;
        }

        private void OnFunctionDrop(DragPerformEvent a, Internal.FunctionGraphReference b,
            Type e)
        {
            // Needs nodeElement set at attach time; the function reference and its target type are
            // stored for the component chosen from the menu.
            var graphEditor = nodeElement.Canvas;
            var graph = graphEditor.GetGraphEditor();
            var assignor = new FunctionFieldAssignor()
            {
                Editor = graph,
                Function = b,
                TargetType = e
            };
            componentList.ShowCreateMenu(worldBound, SlotIndex, assignor, MenuNameType.DisplayName, null);
        }

        private void OnFunctionDragEnter()
        {
            toolbar.RemoveFromHierarchy();
            Hovered = true;
        }

        private void OnFunctionDragLeave()
        {
            Hovered = false;
        }

        private void OnFunctionDragExited()
        {
            Hovered = false;
        }

        private void OnEventDrop(DragPerformEvent a, DragDropContext b)
        {
            // The event's target and graph asset from the drag context are stored for the
            // component chosen from the menu, which is opened with display names.
            var graphEditor = nodeElement.Canvas;
            var graph = graphEditor.GetGraphEditor();
            var assignor = new EventFieldAssignor()
            {
                graphEditor = graph,
                target = b.Target,
                graphAsset = b.Asset
            };
            
            componentList.ShowCreateMenu(worldBound, SlotIndex, assignor, MenuNameType.DisplayName, null);
        }

        private void OnEventDragEnter()
        {
            toolbar.RemoveFromHierarchy();
            Hovered = true;
        }

        private void OnEventDragLeave()
        {
            Hovered = false;
        }

        private void OnEventDragExited()
        {
            Hovered = false;
        }
    }
}
