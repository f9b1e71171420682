/*
 * Shows a reorderable list of typed ports with add and remove buttons, one PortListItem row per
 * entry. Each row has an editable name, a type picker and a port field, all bound to that entry's
 * serialized property. New entries get a fresh id, a name made unique against the others, and int
 * as their type. OnItemChanged disconnects an entry's wires and raises a Deleted event, through
 * the row when one exists and directly otherwise. ShowLabelForItem scrolls to an entry after a
 * delay and lays a PortListLabel over its name until StopRename removes it.
 */
using System;

using Connectors;
using Controls;
using Localization;
using LogicToolkit;
using LogicToolkit.Editors;
using Metadata;

using UnityEditor;
using UnityEditor.UIElements;

using UnityEngine.UIElements;

namespace PropertyDrawers
{
    internal class PortListView : SerializedListBase<TypedPortDrawer>
    {
        /// <summary>
        /// The pending delayed scroll from ShowLabelForItem. It is kept so that a newer call, or
        /// the scroll callback itself, can pause and clear it, leaving at most one pending.
        /// </summary>
        IVisualElementScheduledItem scrollIntoViewSchedule;
        /// <summary>
        /// The overlay currently shown over a row's name, or null; StopRename removes it.
        /// </summary>
        PortListLabel m_EditingElement;

        public PortListView(SerializedProperty property)
            : base(property)
        {
            listView.reorderable = true;
            listView.reorderMode = ListViewReorderMode.Animated;
            listView.showAddRemoveFooter = true;
            // With dynamic-height virtualization only realized rows have elements, which is why
            // OnItemChanged must handle a missing row element.
            listView.virtualizationMethod = CollectionVirtualizationMethod.DynamicHeight;
            listView.style.maxHeight = StyleKeyword.Auto;

            AddToClassList(global::Metadata.PortListView.ElementLabel);

            // Registered in the trickle-down phase, so the list sees focus entering any child
            // before the child does, and any rename overlay is dropped first.
            RegisterCallback<FocusInEvent>(OnFocusIn, TrickleDown.TrickleDown);
        }

        protected override void OnItemAdded(TypedPortDrawer property)
        {
            var defaultName = StringTable.GetString108();
            // Passing null excludes no entry. GetUniqueName returns the default name unchanged
            // when it is free, and a numbered variant otherwise.
            var existingNames = GetItemNamesExcept(null);
            defaultName = ObjectNames.GetUniqueName(existingNames, defaultName);

            // Each new entry gets a new UniqueId; ShowLabelForItem later finds entries by this id.
            property.SetUniqueId(UniqueId.NewId());
            property.SetStringValue(defaultName);
            property.TypedConnector().RebuildAllPorts();
            property.TypedConnector().TypeValue(typeof(int));
        }

        protected override void OnItemChanged(int index)
        {
            var itemElement = listView.GetRootElementForIndex(index);
            if (itemElement == null)
            {
                // Rows scrolled out of view have no element, so the port's wires are dropped and the
                // Deleted event is raised through its drawer.
                var port = GetItems()[index];
                if (port.TypedConnector() != null)
                    GetFirstAncestorOfType<GraphView>().GetGraphEditor().Disconnect(port.TypedConnector());
                SerializedPropertyEvents.Raise(new SerializedPropertyKey(port.Property), SerializedPropertyEventType.Deleted);
                return;
            }
            if (!(itemElement is PortListItem itemField))
            {
                itemField = itemElement.Q<PortListItem>();
            }

            // When a row element exists, the row does the work itself: RaiseDeleted disconnects
            // its PortField and raises Deleted, then UnbindPort detaches the entry.
            itemField.RaiseDeleted();
            itemField.UnbindPort();
        }

        /// <summary>
        /// Rows are created empty and reused. BindItem attaches an entry and UnbindItem detaches
        /// it, so a row must carry no state over from a previous entry.
        /// </summary>
        protected override VisualElement MakeItem()
        {
            var item = new PortListItem(this);
            return item;
        }

        protected override void BindItem(VisualElement element, int index)
        {
            var port = GetItems()[index];
            var field = element as PortListItem;
            field.Index = index;
            field.BindPort(port);
        }

        protected override void OnItemFocused(VisualElement element, int index)
        {
            var field = element as PortListItem;
            // RefreshTypeField starts editing the name label. Scheduling it runs the edit on a
            // later scheduler update instead of inside the focus handling.
            field.schedule.Execute(() => field.RefreshTypeField());
        }

        protected override void UnbindItem(VisualElement element, int index)
        {
            var field = element as PortListItem;
            field.UnbindPort();
        }

        /// <summary>
        /// Collects every entry's name except the one that is the same object as exclude, for
        /// name-uniqueness checks. When exclude is given the array is sized one smaller, so exclude
        /// must be an entry of this list. With 3 entries and one excluded, the result holds the
        /// other 2 names in list order.
        /// </summary>
        internal string[] GetItemNamesExcept(TypedPortDrawer exclude = null)
        {
            var items = GetItems();
            int count = items.GetItemCount();
            if (exclude != null)
            {
                count--;
            }

            var names = new string[count];
            int nameInsertIndex = 0;
            for (int i = 0; i < items.GetItemCount(); i++)
            {
                var item = items.GetItemAt(i);
                if (item == exclude)
                {
                    continue;
                }

                names[nameInsertIndex] = item.GetStringValue();
                nameInsertIndex++;
            }

            return names;
        }

        /// <summary>
        /// Cancels any overlay and pending scroll, then finds the entry with itemId. It returns
        /// null without scheduling anything when no entry matches. Otherwise it returns the row
        /// element as it is at call time, which is null for a row that is not realized.
        /// </summary>
        internal VisualElement ShowLabelForItem(UniqueId itemId)
        {
            StopRename();

            if (scrollIntoViewSchedule != null)
            {
                scrollIntoViewSchedule.Pause();
                scrollIntoViewSchedule = null;
            }

            var items = GetItems();

            TypedPortDrawer port = null;
            int index = -1;

            for (int i = 0; i < items.GetItemCount(); i++)
            {
                var item = items.GetItemAt(i);
                if (item.GetUniqueId() == itemId)
                {
                    index = i;
                    port = item;

                    break;
                }
            }

            if (index < 0)
            {
                return null;
            }

            // The row is captured now. If it is null, the delayed callback looks it up again,
            // since the row may exist by then.
            var itemElement = listView.GetRootElementForIndex(index) as PortListItem;
            scrollIntoViewSchedule = schedule.Execute(
                () =>
                {
                    // The callback clears its own handle first, so the next ShowLabelForItem does
                    // not pause an item that has already run.
                    if (scrollIntoViewSchedule != null)
                    {
                        scrollIntoViewSchedule.Pause();
                        scrollIntoViewSchedule = null;
                    }

                    var target = itemElement ?? listView.GetRootElementForIndex(index) as PortListItem;
                    if (target != null)
                    {
                        // The overlay shows the entry's name, is aimed at the row's name label,
                        // and is added to the scroll view's content container rather than to the
                        // row.
                        var editingElement = new PortListLabel(port, StopRename);
                        editingElement.SetPingTarget(target.m_NameLabel);
                        m_EditingElement = editingElement;

                        var scrollView = listView.Q<ScrollView>();
                        scrollView.contentContainer.Add(m_EditingElement);
                    }

                    // For the first entry, when there are more than two entries, the list scrolls
                    // to entry 1 before entry 0; any other index scrolls straight to itself.
                    if (index == 0 && GetItems().Count > 2)
                    {
                        listView.ScrollToItem(1);
                    }

                    listView.ScrollToItem(index);
                }
            );
            // Runs the callback once, 100 ms from now.
            scrollIntoViewSchedule.ExecuteLater(100);

            return itemElement;
        }

        void OnFocusIn(FocusInEvent evt)
        {
            StopRename();
        }

        /// <summary>
        /// Does nothing when no overlay is shown. It is also the close action handed to each
        /// PortListLabel.
        /// </summary>
        void StopRename()
        {
            if (m_EditingElement != null)
            {
                m_EditingElement.RemoveFromHierarchy();
                m_EditingElement = null;
            }
        }

        /// <summary>
        /// One list row: an editable name label, a type picker, and a container for the PortField
        /// made on each bind. BindPort adds a new PortField on every call and UnbindPort removes
        /// it, so the two calls must alternate.
        /// </summary>
        private class PortListItem : BindableElement
        {
            readonly PortListView m_List;
            internal readonly EditableLabel m_NameLabel;
            readonly VisualElement m_PortContainer;

            /// <summary>
            /// Set when the row attaches to a panel; it can still be null, which OnTypeChanged
            /// allows for.
            /// </summary>
            GraphView m_GraphView;
            PortField m_PortField;
            TypedPortDrawer m_Port;

            public int Index { internal get; set; }

            public PortListItem(PortListView list)
            {
                focusable = true;
                AddToClassList(StringTable.GetString359());

                m_List = list;

                m_NameLabel = new EditableLabel
                {
                    bindingPath = Internal.ArgumentBase.NameLabel,
                    style =
                    {
                        flexGrow = 1,
                        alignSelf = Align.Center
                    }
                };
                m_NameLabel.AddToClassList(StringTable.GetString361());
                // Each value passed through the label's transform is made unique against the other
                // entries' names. This row's own entry is excluded, so keeping its current name is
                // not a clash.
                m_NameLabel.ValueTransform = MakeUniqueName;
                m_NameLabel.SetFocusSource(this);
                Add(m_NameLabel);

                // The binding path joins the port member path and the data port's type member with
                // a StringTable string, so the picker edits the type stored inside this entry's
                // port. The filter excludes abstract, generic and interface types.
                var typeField = new SerializableTypeField(StringTable.GetString0())
                {
                    bindingPath = string.Concat(
                        Core.PortArgument<DataPortWithType>.PortLabel,
                        StringTable.GetString298(),
                        DataPortWithType.Title
                    ),
                    ShowNoneItem = false,
                    TypeFilters = ~(TypeFilters.Abstract | TypeFilters.Generic | TypeFilters.Interface),
                    style =
                    {
                        marginRight = 0
                    },
                };
                // ValueChanged updates the port's data type and appearance, while ChangeCallback
                // raises a Changed event for the entry's property.
                typeField.RegisterValueChangedCallback(OnTypeChanged);
                typeField.ChangeCallback += OnTypeSelected;
                Add(typeField);

                m_PortContainer = new VisualElement();
                Add(m_PortContainer);

                // The graph view is looked up on attach because the row has no ancestors before it
                // is in a panel.
                RegisterCallback<AttachToPanelEvent>(OnAttachToPanel);
                this.AddManipulator(new ContextualMenuManipulator(OnContextMenuPopulate));
            }

            /// <summary>
            /// Binds the whole row to the entry's property, then creates a PortField for the
            /// entry's port member and adds it to the container.
            /// </summary>
            public void BindPort(TypedPortDrawer port)
            {
                m_Port = port;
                this.BindProperty(m_Port.Property);

                var portProperty = m_Port.Property.FindPropertyRelative(Core.PortArgument<DataPortWithType>.PortLabel);
                m_PortField = new PortField(portProperty)
                {
                    style =
                    {
                        marginLeft = 0,
                        marginRight = 0
                    },
                };
                m_PortField.ConfigureField(StringTable.GetString0(), portProperty);
                m_PortContainer.Add(m_PortField);
            }

            /// <summary>
            /// Needs a bound entry, since the event key is built from m_Port.Property. Any port
            /// field is disconnected before the event is raised.
            /// </summary>
            public void RaiseDeleted()
            {
                if (m_PortField != null)
                {
                    m_PortField.Disconnect();
                }

                SerializedPropertyEvents.Raise(new SerializedPropertyKey(m_Port.Property), SerializedPropertyEventType.Deleted);
            }

            /// <summary>
            /// Clears the entry and unbinds before removing the port field. Each step is skipped
            /// when it is already done, so an unbound row is left unchanged.
            /// </summary>
            public void UnbindPort()
            {
                if (m_Port != null)
                {
                    m_Port = null;
                    this.Unbind();
                }

                if (m_PortField != null)
                {
                    m_PortField.RemoveFromHierarchy();
                    m_PortField = null;
                }
            }

            void OnAttachToPanel(AttachToPanelEvent evt)
            {
                m_GraphView = GetFirstOfType<GraphView>();
            }

            void OnTypeSelected(SerializableType type)
            {
                SerializedPropertyEvents.Raise(new SerializedPropertyKey(m_Port.Property), SerializedPropertyEventType.Changed);
            }

            /// <summary>
            /// Returns early when the type is unchanged, no port field is bound, or its connector
            /// is not a DataPortConnectorBase. Otherwise the connector updates its data type, the
            /// field redraws, and the connector is asked to disable incompatible ports for the new
            /// type.
            /// </summary>
            void OnTypeChanged(ChangeEvent<SerializableType> evt)
            {
                if (evt.previousValue == evt.newValue || m_PortField == null)
                {
                    return;
                }

                var connector = m_PortField.PortConnector as DataPortConnectorBase;
                if (connector == null)
                {
                    return;
                }

                var type = evt.newValue.Type;
                connector.UpdateDataType();

                m_PortField.RefreshAppearance();

                connector.DisableIncompatiblePorts(m_GraphView?.GetGraphEditor(), type);
            }

            /// <summary>
            /// Starts editing the name label; OnItemFocused and the rename menu entry both call it.
            /// </summary>
            public void RefreshTypeField()
            {
                m_NameLabel.BeginEdit();
            }

            void OnContextMenuPopulate(ContextualMenuPopulateEvent evt)
            {
                var menu = evt.menu;

                // Adds a single rename entry, always enabled, whose text is localized through
                // ShortcutUtility.
                menu.AppendAction(
                    ShortcutUtility.GetLocalizedMenuText(StringTable.GetString53()),
                    OnRenameAction,
                    _ => DropdownMenuAction.Status.Normal,
                    null
                );
            }

            /// <summary>
            /// With other entries named A and B, renaming this row to A yields a numbered variant
            /// of A, while a name no other entry uses is kept unchanged.
            /// </summary>
            string MakeUniqueName(string value)
            {
                var existingNames = m_List.GetItemNamesExcept(m_Port);
                return ObjectNames.GetUniqueName(existingNames, value);
            }

            void OnRenameAction(DropdownMenuAction action)
            {
                RefreshTypeField();
            }
        }

        /// <summary>
        /// A read-only overlay showing the entry's name as it was when the overlay was created. Its
        /// label ignores picking, so pointer events reach what lies beneath, and onClose is handed
        /// on to PingOverlay.
        /// </summary>
        private class PortListLabel : PingOverlay
        {
            readonly Label m_Label;

            public PortListLabel(TypedPortDrawer port, Action onClose)
                : base(onClose)
            {
                m_Label = new Label
                {
                    pickingMode = PickingMode.Ignore,
                    text = port.GetStringValue()
                };
                m_Label.AddToClassList(StringTable.GetString361());
                Add(m_Label);
            }
        }
    }
}
