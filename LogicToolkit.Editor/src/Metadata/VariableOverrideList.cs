/*
 * Edits a serialized array of variable overrides in a ListView, where each element pairs a
 * blackboard variable id with a value container. Setting SerializedTarget locates the blackboard's
 * variable storage on the target and attaches a manipulator whose callback refreshes the rows when
 * that storage changes. The custom add button opens a menu of the blackboard variables that have
 * no override yet. Picking one appends an element and fills in its id and a new container of the
 * matching type. Rows are VariableOverrideItem instances, which resolve and check their own data
 * against SerializedTarget.
 */
using System;
using System.Collections.Generic;
using Controls;
using Localization;
using LogicToolkit;
using LogicToolkit.Editors;
using LogicToolkit.UnityEditorBridge.UIElements.Extensions;
using UnityEditor;
using UnityEngine;
using UnityEngine.Pool;
using UnityEngine.UIElements;

namespace Metadata
{
    internal partial class VariableOverrideList : VisualElement
    {
        private readonly ListView m_ListView;
        /// <summary>
        /// Array property the list is bound to; each element holds an id and a value sub-property.
        /// </summary>
        private readonly SerializedProperty m_StorageAssetProperty;

        private PanelAttachManipulator m_DataBinding;

        private SerializedObject m_SerializedObject;

        public SerializedObject SerializedTarget
        {
            get => m_SerializedObject;
            set
            {
                // Skipping an unchanged value avoids adding a second manipulator for the same
                // object.
                if (m_SerializedObject == value)
                {
                    return;
                }

                m_SerializedObject = value;

                if (m_SerializedObject != null)
                {
                    var rootProperty = LogicEditorWindow.FindTargetFieldProperty(m_SerializedObject);

                    var blackboardProperty = rootProperty.FindPropertyRelative(LogicController.GetBlackboardPropertyName());
                    var variablesProperty = blackboardProperty.FindPropertyRelative(Blackboard.GetVariablesPropertyName());
                    var storageProperty = variablesProperty.FindPropertyRelative(Internal.IdentifiedList<long, Internal.BlackboardEntry>.Label());

                    // Watches the blackboard's variable storage, not the override array, so
                    // renamed or retyped variables refresh the rows.
                    m_DataBinding = new PanelAttachManipulator(storageProperty, p => OnSharedBlackboardValuesChanged(p));

                    this.AddManipulator(m_DataBinding);
                }
                else
                {
                    // Clearing to null detaches and drops the current watcher.
                    if (m_DataBinding != null)
                    {
                        m_DataBinding.ClearTarget();
                        m_DataBinding = null;
                    }
                }
            }
        }
        
        public VariableOverrideList(SerializedProperty storageAssetProperty)
        {
            StyleSheetLoader.ApplyStyleSheets(this);
            StyleSheetLoader.ApplyStyleSheet(this, StringTable.GetString39());

            m_StorageAssetProperty = storageAssetProperty;

            var listView = new ListView()
            {
                showAddRemoveFooter = true,
                reorderable = true,
                reorderMode = ListViewReorderMode.Animated,
                showFoldoutHeader = true,
                headerTitle = L10n.Tr(StringTable.GetString246()),
                showBoundCollectionSize = false,
                showBorder = true,

                bindingPath = m_StorageAssetProperty.propertyPath,
                virtualizationMethod = CollectionVirtualizationMethod.DynamicHeight,
            };

            listView.makeItem = MakeDataItem;
            listView.bindItem = BindDataItem;
            listView.unbindItem = UnbindItem;

            // Replaces the default add, which would append a blank element, with the variable
            // picker.
            listView.overridingAddButtonBehavior = AddOverrideVariable;

            m_ListView = listView;

            Add(m_ListView);

            // The footer add button is found by its standard name and restyled to show an icon
            // instead of text.
            name = BaseListView.footerAddButtonName;
            var button = listView.Q<Button>(name);
            button.AddToClassList(StringTable.GetString110());
            button.text = StringTable.GetString0();
            button.Add(new Image()
            {
                image = EditorGUIUtility.FindTexture(StringTable.GetString111()),
                scaleMode = ScaleMode.ScaleToFit
            });
        }
       
        
        private VisualElement MakeDataItem()
        {
            return new VariableOverrideItem(this);
        }

        private void BindDataItem(VisualElement element, int index)
        {
            var wrapper = m_ListView.itemsSource[index];

            // A ListView bound by path supplies SerializedProperty items, which the cast relies
            // on.
            var serializedProperty = (SerializedProperty)wrapper;
            var item = element as VariableOverrideItem;

            item.Bind(serializedProperty);
        }

        private void UnbindItem(VisualElement element, int index)
        {
            var item = element as VariableOverrideItem;
            item.Unbind();
        }



        public void ClearListItems()
        {
            var viewController = m_ListView.viewController;
            // Calls ClearItems only when there is something to remove.
            if (viewController != null && viewController.GetItemsCount() > 0)
            {
                viewController.ClearItems();
            }
        }

        public void RefreshList()
        {
            m_ListView.RefreshItems();
        }
        
        private void OnSharedBlackboardValuesChanged(SerializedProperty p)
        {
            m_ListView.RefreshItems();
        }

        private void AddOverrideVariable(BaseListView listView, Button addButton)
        {
            // With no target there is no blackboard to offer, so the button does nothing.
            if (SerializedTarget == null || SerializedTarget.targetObject == null)
            {
                return;
            }

            var menu = new AdvancedMenu();

            var logicAsset = SerializedTarget.targetObject as LogicAsset;
            var blackboard = logicAsset.LogicController.Blackboard;

            // Ids already overridden are gathered in a pooled set; for example, with overrides for
            // ids 3 and 7 and blackboard entries 3, 5 and 7, only 5 is offered.
            using (CollectionPool<HashSet<long>, long>.Get(out var used))
            {
                for (var i = 0; i < m_StorageAssetProperty.arraySize; i++)
                {
                    var next = m_StorageAssetProperty.GetArrayElementAtIndex(i);
                    var id = next.FindPropertyRelative(StringTable.GetString247());
                    used.Add(id.longValue);
                }

                for (int i = 0; i < blackboard.VariablesCount; i++)
                {
                    var item = blackboard.GetEntryAt(i);
                    // Entries without a managed value are skipped because their value type, and so
                    // their container type, cannot be known.
                    if (used.Contains(item.Id) || item.GetManagedReference() == null)
                    {
                        continue;
                    }

                    var menuItem = menu.AddItem<VariableMenuItem>(item.GetName());

                    menuItem.Data = item;

                    var type = item.GetManagedReference().GetValueType();
                    menuItem.Icon = MemberIcons.IconForType(type);
                    menuItem.Tint = TypeDisplayUtility.GetTypeColor(type);
                    menuItem.Subtitle = TypeDisplayUtility.GetTypeName(type, false);
                }
            }

            // The menu opens at the add button's screen rectangle.
            var worldPosition = addButton.panel.WorldToScreen(addButton.worldBound);
            menu.Show(worldPosition, SelectVariableMenu);
        }



        private void SelectVariableMenu(AdvancedMenuItem item)
        {
            if (item is VariableMenuItem newMenu)
            {
                var variableData = newMenu.Data;
                var valueType = variableData.GetManagedReference().GetValueType();
                var containerType = Internal.VariableOverrideEntry.GetContainerType(valueType);

                // Fills each newly added element with the chosen id and a fresh container, then
                // applies the change once for all of them.
                void OnResize(IEnumerable<int> indexes)
                {
                    foreach (var index in indexes)
                    {
                        var prop = m_StorageAssetProperty.GetArrayElementAtIndex(index);
                        var idProp = prop.FindPropertyRelative(StringTable.GetString247());

                        idProp.longValue = variableData.Id;
                        
                        var valueProp = prop.FindPropertyRelative(StringTable.GetString608());
                        valueProp.managedReferenceValue = Activator.CreateInstance(containerType);

                    }
                    m_StorageAssetProperty.serializedObject.ApplyModifiedProperties();
                }

                // The handler is attached only around this single AddItems call, so later
                // additions are not filled with this variable.
                m_ListView.itemsAdded += OnResize;
                m_ListView.viewController.AddItems(1);
                m_ListView.itemsAdded -= OnResize;
            }
        }

        private class VariableMenuItem : AdvancedMenuItem
        {
            /// <summary>
            /// Blackboard entry chosen by this menu item, read back in SelectVariableMenu.
            /// </summary>
            public Internal.BlackboardEntry Data;
        }
    }
}
