/*
 * Editable, reorderable list of named parameter types backed by a serialized array, built through
 * overrides of SerializedListBase. MakeItem creates a TypeListItem row, BindItem ties it to the
 * item at an index, and UnbindItem and OnItemChanged release it. New items get a unique default
 * name, a fresh id and int as their type. Renamed rows are passed through GetNamesExcept and
 * ObjectNames.GetUniqueName so the name differs from every other row's. Each row holds an editable
 * name label and a type picker, both bound by path to the item's property.
 */
using System;
using App.Blackboard.Data;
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
    internal class SerializableTypeListView : SerializedListBase<SerializableTypeItem>
    {
        public SerializableTypeListView(SerializedProperty source) :
            base(source)
        {
            listView.reorderable = true;
            listView.reorderMode = ListViewReorderMode.Animated;
            listView.showAddRemoveFooter = true;
            // DynamicHeight measures each row instead of assuming one fixed height, and maxHeight
            // Auto removes the height cap so the list grows with its rows.
            listView.virtualizationMethod = CollectionVirtualizationMethod.DynamicHeight;
            listView.style.maxHeight = StyleKeyword.Auto;
            listView.showBorder = true;
        }

        /// <summary>
        /// Makes the new entry's name unique against all current names. For example, with the base
        /// name "X" and existing names {"X", "X (1)"}, GetUniqueName returns "X (2)".
        /// </summary>
        protected override void OnItemAdded(SerializableTypeItem property)
        {
            string name = StringTable.GetString108();
            string[] names = GetNamesExcept(null);
            name = ObjectNames.GetUniqueName(names, name);
            // Each item gets its own new id; int is the starting type.
            property.SetUniqueId(UniqueId.NewId());
            property.SetStringValue(name);
            property.Type = typeof(int);
        }

        protected override void OnItemChanged(int index)
        {
            VisualElement root = listView.GetRootElementForIndex(index);
            // A row scrolled out of view has no element, and nothing is bound for it.
            if (root == null)
                return;
            // The root may be a container around the row rather than the row itself, so Q searches
            // its descendants.
            if (root is not TypeListItem ve)
            {
                ve = root.Q<TypeListItem>();
            }
            ve.Reset();
            // Dropping the binding here means the next BindItem attaches the row to current data
            // rather than to stale data.
            ve.Unbind();
        }

        protected override VisualElement MakeItem()
        {
            TypeListItem ve = new TypeListItem(this);
            return ve;
        }

        protected override void BindItem(VisualElement element, int index)
        {
            // index comes from the list view and has to be within the item count.
            SerializableTypeItem item = GetItems()[index];
            TypeListItem ve = element as TypeListItem;
            ve.index = index;
            ve.Bind(item);
        }

        protected override void OnItemFocused(VisualElement element, int index)
        {
            TypeListItem ve = element as TypeListItem;
            // Editing starts on a later scheduler tick, after the focus event has finished.
            ve.schedule.Execute(() => ve.RefreshNameField());
        }

        protected override void UnbindItem(VisualElement element, int index)
        {
            TypeListItem ve = element as TypeListItem;
            ve.Unbind();
        }

        /// <summary>
        /// Returns every item's name in list order, except for exclude when one is given. The array
        /// length assumes exclude is one of the items. For example, three items with the second
        /// excluded give [first, third], and a null exclude returns all three names.
        /// </summary>
        internal string[] GetNamesExcept(SerializableTypeItem exclude = null)
        {
            var items = GetItems();
            int totalCount = items.GetItemCount();
            if (exclude != null)
            {
                totalCount--;
            }

            string[] names = new string[totalCount];
            int setCount = 0;
            for (int i = 0; i < items.GetItemCount(); i++)
            {
                SerializableTypeItem m = items.GetItemAt(i);
                // Items are compared with ==, so exclude is skipped where this test matches.
                if (m == exclude)
                {
                    continue;
                }
                names[setCount] = m.GetStringValue();
                setCount++;
            }
            return names;
        }

        /// <summary>
        /// One list row: an inline-editable name and a type picker, both resolved against the bound
        /// item's property.
        /// </summary>
        private class TypeListItem : BindableElement
        {
            /// <summary>
            /// Used to ask for the other rows' names when making a rename unique.
            /// </summary>
            private SerializableTypeListView owner;
            private EditableLabel nameModification;
            private GraphView graphView;
            /// <summary>
            /// Null while the row is unbound; Unbind uses this as its marker.
            /// </summary>
            private SerializableTypeItem typeItem;
            public int index;

            public TypeListItem(SerializableTypeListView owner)
            {
                focusable = true;
                AddToClassList(StringTable.GetString359());
                this.owner = owner;
                // The binding path lets BindProperty fill this label from the item's name child.
                nameModification = new EditableLabel()
                {
                    bindingPath = Core.ParameterType.NameLabel,
                    style =
                    {
                        flexGrow = 1,
                        alignSelf = Align.Center,
                    }
                };
                nameModification.AddToClassList(StringTable.GetString361());
                // Each edited name passes through OnCalculateNewVariableName before it is stored.
                nameModification.ValueTransform = OnCalculateNewVariableName;
                nameModification.SetFocusSource(this);
                Add(nameModification);

                // The ~ clears the Delegate, Attribute and Static bits and sets every other bit,
                // giving -897 rather than 4095 minus those three.
                SerializableTypeField typeField = new SerializableTypeField(StringTable.GetString0())
                {
                    bindingPath = Core.ParameterType.GetTypeKey(),
                    ShowNoneItem = false,
                    TypeFilters = ~(TypeFilters.Delegate | TypeFilters.Attribute | TypeFilters.Static),
                    style =
                    {
                        marginRight = 0,
                    }
                };
                typeField.RegisterValueChangedCallback(new EventCallback<ChangeEvent<SerializableType>>(OnVariableTypeChanged));
                Add(typeField);

                // Ancestors exist only once the row is attached to a panel, so the GraphView
                // lookup waits for that event.
                RegisterCallback<AttachToPanelEvent>(OnAttachedToPannel);
                this.AddManipulator(new ContextualMenuManipulator(OnContextMenuPopulate));//生成右键菜单
            }

            /// <summary>
            /// BindProperty resolves the label's and type field's binding paths against this item's
            /// property.
            /// </summary>
            public void Bind(SerializableTypeItem item)
            {
                typeItem = item;
                this.BindProperty(typeItem.Property);
            }

            public void Reset()
            {

            }

            /// <summary>
            /// The null check makes repeated calls harmless; only the first call after a Bind
            /// clears typeItem and the bindings.
            /// </summary>
            public void Unbind()
            {
                if (typeItem != null)
                {
                    typeItem = null;
                    BindingExtensions.Unbind(this);
                }
            }

            private void OnAttachedToPannel(AttachToPanelEvent evt)
            {
                graphView = GetFirstOfType<GraphView>();
            }

            private void OnVariableTypeChanged(ChangeEvent<SerializableType> evt)
            {
                if (evt.previousValue == evt.newValue)
                {
                    return;
                }
            }

            public void RefreshNameField()
            {
                nameModification.BeginEdit();
            }

            private void OnContextMenuPopulate(ContextualMenuPopulateEvent evt)
            {
                var menu = evt.menu;
                // The rename action is always enabled and starts inline editing of the name.
                menu.AppendAction(ShortcutUtility.GetLocalizedMenuText(StringTable.GetString53()), OnModificationMenuAction, DropdownMenuAction.AlwaysEnabled);
            }

            private string OnCalculateNewVariableName(string name)
            {
                // The row's own item is excluded so its current name does not count as a clash;
                // for example, confirming "A" unchanged keeps "A" instead of giving "A (1)".
                string[] names = owner.GetNamesExcept(typeItem);
                return ObjectNames.GetUniqueName(names, name);
            }

            private void OnModificationMenuAction(DropdownMenuAction evt)
            {
                RefreshNameField();
            }
        }
    }
}
