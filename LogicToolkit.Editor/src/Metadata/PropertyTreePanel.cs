/*
 * Shows the items of a NodeTreeController, built from a serialized property and a list of name
 * editors, in a UI Toolkit TreeView and passes the chosen item to a callback. The controller is
 * given a hidden host element and raises Changed. The panel answers Changed by loading the
 * controller's items as the new roots, rebuilding the view and expanding again the items that were
 * open before, matched by their InstanceReference target. Each row is a TreeItemElement bound to
 * the item's NameEditor property. Graph entries get a read-only name and an object field, and
 * other items get a rename context menu.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Localization;
using Controls;
using Reflection;
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.UIElements;

namespace Metadata {
    internal class PropertyTreePanel: VisualElement {
        private readonly SerializedProperty property;
        private readonly NodeTreeController treeController;
        /// <summary>
        /// Never displayed; it is passed to the controller and carries the manipulator built in the
        /// constructor.
        /// </summary>
        private readonly VisualElement hiddenHost;
        private readonly TreeView treeView;
        private readonly Action<NodeTreeController.NodeTreeItem> onItemSelected;

        public NodeTreeController ViewModel => treeController;

        public PropertyTreePanel(SerializedProperty property, SerializedList<NameEditor> names, Action<NodeTreeController.NodeTreeItem> onItemSelected) {
            style.flexGrow = 1;

            this.AddToClassList(StringTable.GetString171());

            this.property = property;
            this.onItemSelected = onItemSelected;
            hiddenHost = new VisualElement() {style = {display = DisplayStyle.None}};
            Add(hiddenHost);
            treeController = new NodeTreeController(hiddenHost, property, names);
            // The handler is subscribed and treeView is assigned before RebuildTree runs, so a
            // Changed event raised by the first Build can fill the view.
            treeController.Changed += OnTreeChanged;

            // The manipulator receives OnPropertyChanged, which does a full Build of the
            // controller.
            PanelAttachManipulator manipulator = new PanelAttachManipulator(this.property, OnPropertyChanged);

            hiddenHost.AddManipulator(manipulator);

            TreeView view = new TreeView(MakeItem, BindItem);
            view.style.flexGrow = 1;
            view.selectionType = SelectionType.Single;
            view.unbindItem = UnbindItem;
            treeView = view;
            treeView.selectionChanged += OnSelectionChanged;
            Add(treeView);

            RebuildTree();

            ScrollView scrollView = treeView.Q<ScrollView>();
            // Stopping NavigationCancelEvent during trickle-down at the inner ScrollView keeps
            // cancel navigation from reaching elements inside the tree and from bubbling past it.
            scrollView.RegisterCallback<NavigationCancelEvent>(evt => evt.StopPropagation(), TrickleDown.TrickleDown);
        }

        /// <summary>
        /// Because this does not notify, selectionChanged does not fire and onItemSelected is not
        /// called.
        /// </summary>
        public void ClearSelection() {
            treeView.SetSelectionWithoutNotify(Array.Empty<int>());
        }

        /// <summary>
        /// Gives the Target of the controller's RootItem, or the default InstanceReference when
        /// RootItem returns null; the TreeView's own selection is not read.
        /// </summary>
        public InstanceReference GetSelectedKey() {
            return ViewModel
                .RootItem()
                ?.Target ?? default(InstanceReference);
        }

        public bool ContainsItem(InstanceReference key) {
            return ViewModel
                .TryGetId(key, out int id);
        }

        /// <summary>
        /// When the key has no id in the controller, the current selection is left as it is and
        /// false is returned.
        /// </summary>
        public bool SelectItem(InstanceReference key) {
            if (ViewModel
                    .TryGetId(key, out int id)) {
                treeView.SetSelectionById(id);

                return true;
            }

            return false;
        }

        /// <summary>
        /// The item may be null, and the callback is invoked only when one was supplied.
        /// </summary>
        private void OnSelectionChanged(IEnumerable<object> selection) {
            NodeTreeController.NodeTreeItem item = treeView.FindItemOrFirst<NodeTreeController.NodeTreeItem>(selection);
            onItemSelected?.Invoke(item);
        }

        /// <summary>
        /// A reusable row; the TreeView recycles instances, so all per-item state is reset in Bind.
        /// </summary>
        internal class TreeItemElement: BindableElement {
            public static readonly string ItemClass = StringTable.GetString577();
            /// <summary>
            /// Each of these modifier classes is ItemClass with a suffix appended.
            /// </summary>
            public static readonly string IconClass = string.Concat(ItemClass, StringTable.GetString574());
            public static readonly string FieldClass = string.Concat(ItemClass, StringTable.GetString575());
            public static readonly string ObjectClass = string.Concat(ItemClass, StringTable.GetString578());
            public static readonly string SelectedClass = string.Concat(ItemClass, StringTable.GetString579());
            private Image icon;
            private EditableLabel nameLabel;
            /// <summary>
            /// Set by BindItem and read by the right-click handler that MakeItem registers.
            /// </summary>
            public int itemIndex;
            private ContextualMenuManipulator contextMenu;
            private ObjectReferenceField objectField;

            public TreeItemElement() {
                focusable = true;

                AddToClassList(StringTable.GetString359());
                AddToClassList(ItemClass);
                icon = new Image() {scaleMode = ScaleMode.ScaleToFit};
                icon.AddToClassList(StringTable.GetString360());

                icon.AddToClassList(IconClass);

                Add(icon);
                // The binding path is resolved against the property bound in Bind, so the label
                // shows the item's title field.
                nameLabel = new EditableLabel {bindingPath = Internal.NodeRecord.TitleKey()};

                nameLabel.AddToClassList(StringTable.GetString361());
                nameLabel.AddToClassList(FieldClass);
                nameLabel.SetFocusSource(this);
                Add(nameLabel);

                // Created once and not added here; Bind adds it only for graph entries that have a
                // graph object.
                objectField = new ObjectReferenceField() {
                    style = {
                        flexGrow = 0,
                        flexShrink = 1,
                        alignSelf = Align.Center
                    }
                };

                // Kept as a field so Bind can add or remove the same instance as rows are reused.
                contextMenu = new ContextualMenuManipulator(OnPopulateMenu);
            }

            public NodeTreeController.NodeTreeItem BoundItem { get; private set; }

            public void Bind(NodeTreeController.NodeTreeItem item) {
                // Dropping the previous binding first keeps a recycled row from still editing the
                // item it showed before.
                BindingExtensions.Unbind(this);
                BoundItem = item;
                NameEditor editor = BoundItem
                    .GetGraphObject();
                this.BindProperty(editor.Property);
                icon.image = BoundItem
                    .GetIcon();

                // Graph entries are marked selected when their graph object is the active one,
                // cannot be renamed and have no context menu.
                if (item is NodeTreeController.GraphEntry entry) {
                    EnableInClassList(SelectedClass, entry.GetGraphObject() == entry.GetActiveGraphObject());
                    nameLabel.SetEditable(false);
                    this.RemoveManipulator(contextMenu);

                    if (entry.Graph() != null) {
                        Add(objectField);
                        objectField.value = entry.Graph();
                    }
                    else {
                        // Removing the field when there is no graph keeps a recycled row from
                        // showing a stale reference.
                        objectField.RemoveFromHierarchy();
                    }
                }
                else {
                    EnableInClassList(SelectedClass, false);
                    nameLabel.SetEditable(true);
                    this.AddManipulator(contextMenu);
                    objectField.RemoveFromHierarchy();
                }
            }

            public void Unbind() {
                BoundItem = null;
                BindingExtensions.Unbind(this);
            }

            private void OnPopulateMenu(ContextualMenuPopulateEvent evt) {
                DropdownMenu menu = evt.menu;
                menu.AppendAction(ShortcutUtility.GetLocalizedMenuText(StringTable.GetString53()), OnRenameAction, DropdownMenuAction.Status.Normal);
            }

            private void OnRenameAction(DropdownMenuAction action) {
                nameLabel.BeginEdit();
            }

            /// <summary>
            /// Displays the referenced object through a label bound to a SerializedObject taken
            /// from SerializedObjectCache; the scope is held only while the field is attached and
            /// is replaced whenever the value changes.
            /// </summary>
            internal class ObjectReferenceField: BindableValueField<UnityEngine.Object> {
                private readonly Label label;
                private SerializedObjectScope scope;

                public ObjectReferenceField() {
                    label = new Label {bindingPath = StringTable.GetString706()};
                    label.SetEnabled(false);
                    Add(label);

                    RegisterCallback<AttachToPanelEvent>(OnAttachToPanel);
                    RegisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
                    RegisterCallback<MouseDownEvent>(OnMouseDown);
                }

                private void OnAttachToPanel(AttachToPanelEvent evt) {
                    // Releasing before acquiring keeps a repeated attach from holding two scopes.
                    ReleaseScope();
                    AcquireScope();
                }

                private void OnDetachFromPanel(DetachFromPanelEvent evt) {
                    ReleaseScope();
                }

                private void ReleaseScope() {
                    if (scope != null) {
                        this.Unbind();
                        scope.Dispose();
                        scope = null;
                    }
                }

                private void AcquireScope() {
                    // A null value leaves the field without a scope or binding, so the label stays
                    // unbound.
                    if (value != null) {
                        scope = SerializedObjectCache.Acquire(value);
                        this.Bind(scope.SerializedObject);
                    }
                }

                public override void SetValueWithoutNotify(UnityEngine.Object value) {
                    base.SetValueWithoutNotify(value);
                    ReleaseScope();
                    AcquireScope();
                }

                /// <summary>
                /// Only the left button is handled; both click branches stop propagation so
                /// ancestors such as the TreeView do not also process the click.
                /// </summary>
                private void OnMouseDown(MouseDownEvent evt) {
                    if (evt.button != (int) MouseButton.LeftMouse)
                        return;

                    UnityEngine.Object target = value;

                    // The component check uses Unity's object truth test, so a destroyed component
                    // is not swapped for its gameObject.
                    if (target is Component component && component)
                        target = component.gameObject;

                    if (target == null)
                        return;

                    // A single click pings the object in the editor unless shift or ctrl is held;
                    // a double click opens it through AssetDatabase.
                    if (evt.clickCount == 1) {
                        if (!(evt.shiftKey || evt.ctrlKey) && target) {
                            EditorGUIUtility.PingObject(target);
                        }
                        evt.StopPropagation();
                    }
                    else if (evt.clickCount == 2) {
                        if (target) {
                            AssetDatabase.OpenAsset(target);
                            GUIUtility.ExitGUI();
                        }
                        evt.StopPropagation();
                    }
                }
            }
        }

        /// <summary>
        /// A right click selects the row first when it is not already selected, so the context menu
        /// that follows applies to the clicked item.
        /// </summary>
        private VisualElement MakeItem() {
            TreeItemElement element = new TreeItemElement();
            element.RegisterCallback<MouseDownEvent>(evt => {
                if (evt.button == (int) MouseButton.RightMouse) {
                    int index = element.itemIndex;

                    if (!treeView.selectedIndices.Contains(index)) {
                        treeView.SetSelection(index);
                    }
                }
            });
            return element;
        }

        private void BindItem(VisualElement element, int index) {
            NodeTreeController.NodeTreeItem item = treeView.GetItemDataForIndex<NodeTreeController.NodeTreeItem>(index);
            TreeItemElement itemElement = element as TreeItemElement;
            // The index is stored on the row for the right-click handler registered in MakeItem.
            itemElement.itemIndex = index;
            itemElement.Bind(item);
        }

        private void UnbindItem(VisualElement element, int index) {
            TreeItemElement itemElement = element as TreeItemElement;
            itemElement.Unbind();
        }

        private void RebuildTree() {
            treeController.Build();
        }

        /// <summary>
        /// Ids can change across a rebuild, so expansion is recorded by target. For example, an
        /// item open under id 5 before may get id 9 after; its target is kept in the set and
        /// TryGetId maps it to 9.
        /// </summary>
        private void OnTreeChanged() {
            HashSet<InstanceReference> expanded = new HashSet<InstanceReference>();
            TreeViewController controller = treeView.viewController;

            if (controller != null) {
                for (int index = 0; index < controller.GetItemsCount(); index++) {
                    int id = controller.GetIdForIndex(index);

                    if (controller.IsExpanded(id)) {
                        NodeTreeController.NodeTreeItem item = controller.GetItemForIndex(index) as NodeTreeController.NodeTreeItem;
                        expanded.Add(item.Target);
                    }
                }
            }

            treeView.SetRootItems(treeController.Items());
            treeView.Rebuild();

            foreach (InstanceReference key in expanded) {
                if (treeController.TryGetId(key, out int itemId)) {
                    // Passing false expands only that item and not its children; targets the
                    // controller no longer knows are skipped.
                    treeView.ExpandItem(itemId, false);
                }
            }
        }


        /// <summary>
        /// Resets the controller; any refresh of the view depends on whether Reset raises Changed.
        /// </summary>
        public void Reload() {
            treeController.Reset();
        }

        /// <summary>
        /// The changed property is not inspected; every change leads to a full Build.
        /// </summary>
        private void OnPropertyChanged(SerializedProperty changedProperty) {
            RebuildTree();
        }
    }
}
