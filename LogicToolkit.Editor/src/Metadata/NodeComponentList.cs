/*
 * A VisualElement that displays a serialized array of node components as a toolbar (label and add
 * button), a drop slot and a container of NodeComponentSelector rows. Rows are kept in a
 * dictionary keyed by each element's managed-reference id, and RefreshList reconciles that
 * dictionary with the array: rows whose id disappeared are removed, new ids get new rows, and
 * moved rows are rebound and repositioned. The add button, context menu and type selector feed
 * AddNodeComponent in the partial class. Choosing a script that does not exist yet generates it
 * and stores a NewScriptCache, which TryUpdateScriptCache consumes later through the graph
 * editor's handler while this element is attached to a panel.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using Connectors;
using Controls;
using Localization;
using LogicToolkit;
using LogicToolkit.Editors;
using LogicToolkit.ScriptGenerator.Core;
using LogicToolkit.UnityEditorBridge.Extensions;
using LogicToolkit.UnityEditorBridge.UIElements.Extensions;
using PropertyDrawers;
using Reflection;
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.UIElements;
using FieldInfo = System.Reflection.FieldInfo;
using Object = UnityEngine.Object;
using FieldBinding = Reflection.FieldBinding;
using AssemblyInfo = Controls.AssemblyInfo;

namespace Metadata
{
    /// <summary>
    /// UIElements style list for node components
    /// </summary>
    partial class NodeComponentList : VisualElement
    {
        /// <summary>
        /// The array every index in this class refers to; rows are created and bound to its
        /// elements.
        /// </summary>
        public readonly SerializedProperty ComponentsProperty;
        public const string ListClassName = "node-component-list";
        public const string ContainsContentsClass = "contains-contents";
        public const string HeaderClassName = "node-component-list__header";
        /// <summary>
        /// Ids stay with their element when the array is reordered, so rows are reused and only
        /// rebound instead of recreated.
        /// </summary>
        readonly Dictionary<long, NodeComponentSelector> selectorsById;
        readonly Toolbar _toolbar;
        readonly VisualElement _elements;
        readonly DropSlotElement _dropSlot;
        /// <summary>
        /// Built from the list field's FieldInfo; decides which types are supported and whether a
        /// type is stored inside an ExtendedComponent wrapper.
        /// </summary>
        public readonly FieldBinding ComponentFilter;

        public readonly NodeEditor OwnerEditor;

        /// <summary>
        /// The filter comes from the list property's own field and the label from its display name.
        /// </summary>
        public NodeComponentList(NodeEditor nodeEditor, SerializedProperty listProp)
            : this(nodeEditor, listProp, LogicToolkit.UnityEditorBridge.ScriptAttributeUtilityBridge.GetFieldInfoFromProperty(listProp, out _), null)
        {
        }

        /// <summary>
        /// selectorsById must exist before the RefreshList call at the end, which builds the
        /// initial rows; a null displayName falls back to the property's localized display name.
        /// </summary>
        public NodeComponentList(NodeEditor nodeEditor, SerializedProperty listProp, FieldInfo listfieldInfo, string displayName)
        {
            selectorsById = new Dictionary<long, NodeComponentSelector>();

            AddToClassList(StringTable.GetString210());
            OwnerEditor = nodeEditor;
            ComponentFilter = FieldBinding.GetBinding(listfieldInfo);
            ComponentsProperty = listProp;

            _toolbar = new Toolbar();
            _toolbar.AddToClassList(StringTable.GetString211());
            hierarchy.Add(_toolbar);

            if (displayName == null) 
                displayName = listProp.GetLocalizedDisplayName();

            var label = new Label()
            {
                text = displayName,
                tooltip = listProp.tooltip,
                style =
                {
                    flexGrow = 1,
                    paddingLeft = 6,
                    paddingRight = 6,
                    paddingTop = 2,
                    paddingBottom = 2
                }
            };
            _toolbar.Add(label);

            var addControl = new TextButton
            {
                tooltip = L10n.Tr(StringTable.GetString212())
            };
            addControl.clicked += ShowAddList;
            addControl.AddToClassList(StringTable.GetString42());
            _toolbar.Add(addControl);

            // The drop slot starts inactive and sits above the row container in the hierarchy.
            _dropSlot = new DropSlotElement(this) { Active = false };
            hierarchy.Add(_dropSlot);
            _elements = new VisualElement();
            hierarchy.Add(_elements);

            VisualElementExtensions.AddManipulator(this, new ContextualMenuManipulator(ShowContextMenu));

            // Ties OnComponentsChanged to ComponentsProperty through a PanelAttachManipulator.
            var getTool = new PanelAttachManipulator(ComponentsProperty, OnComponentsChanged);
            VisualElementExtensions.AddManipulator(this, getTool);

            RefreshList();

            RegisterCallback<AttachToPanelEvent>(OnListElementAdded);
            RegisterCallback<DetachFromPanelEvent>(OnListElementRemoved);
        }


        /// <summary>
        /// Removing before adding keeps the handler registered once when the element is attached
        /// again.
        /// </summary>
        void OnListElementAdded(AttachToPanelEvent evt)
        {
            OwnerEditor.GraphEditor.RemoveNewScriptCacheHandler(TryUpdateScriptCache);
            OwnerEditor.GraphEditor.AddNewScriptCacheHandler(TryUpdateScriptCache);
        }

        void OnListElementRemoved(DetachFromPanelEvent evt)
        {
            OwnerEditor.GraphEditor.RemoveNewScriptCacheHandler(TryUpdateScriptCache);
        }

        /// <summary>
        /// Returns false when the cache was made for another object or property path, letting
        /// another list claim it; otherwise adds the generated type at the cached index with no
        /// menu context and returns true.
        /// </summary>
        async Task<bool> TryUpdateScriptCache(NewScriptCache cache)
        {
            if (cache.cachedTarget != ComponentsProperty.serializedObject.targetObject || cache.cachedName != ComponentsProperty.propertyPath)
                return false;

            var index = cache.selectedIndex;
            var type = cache.sourceType.Type;
            var fieldAssignor = cache.FieldAssignor;

            // A graph-editor handler assignor gets to finish its async work before the component
            // is added.
            if (fieldAssignor is IGraphEditorHandler handler)
                await handler.HandleAsync(OwnerEditor.GraphEditor);

            AddNodeComponent(type, index, null, fieldAssignor);

            RefreshList();
            return true;
        }

        void ShowAddList()
        {
            // Anchors the menu at the toolbar and appends, using -1 as the index.
            ShowCreateMenu(_toolbar.worldBound, -1);
        }

        /// <summary>
        /// Evalutes whether the specified component type is supported in general types in this category
        /// </summary>
        /// <param name="type">the type to restrict to</param>
        public bool CanAddType(Type type)
        {
            // A type must pass both the list's filter and the type restriction for the owning
            // node's type.
            if (!ComponentFilter.IsSupported(type)) return false;
            var supportType = TypeRestriction.GetFor(type);
            return supportType.IsSupported(OwnerEditor.NodeType);
        }

        /// <summary>
        /// Shows a list to add a new node component to this list
        /// </summary>
        /// <param name="rect">parent rect</param>
        /// <param name="index">position of new node</param>
        /// <param name="fieldAssignor">assign or share to this field</param>
        /// <param name="menuNameType">menu name type to show</param>
        /// <param name="onCreateAdditionalComponents">The callback to add additional components</param>
        public void ShowCreateMenu(Rect rect, int index, 
            FieldAssignor fieldAssignor = null, MenuNameType menuNameType = MenuNameType.Ajustment, Action onCreateAdditionalComponents = null)
        {
            // Read when the menu opens; it is stored later as cache.isValid if a new script is
            // generated.
            var useDefaultFlag = ConvertibleTypeRegistry.enabled;
            var screenPosition = panel.WorldToScreen(rect);

            bool isPortFieldIsDataPortOrNull;
            // True with no assignor, or with a graph-handler assignor that is either not a
            // PortFieldAssignor or whose connector is an IDataPortConnector; any other assignor
            // gives false.
            if (fieldAssignor == null || fieldAssignor is IGraphEditorHandler)
            {
                var portFieldAssignor = fieldAssignor as PortFieldAssignor;
                isPortFieldIsDataPortOrNull = portFieldAssignor == null || portFieldAssignor.PortConnector is IDataPortConnector;
            }
            else
            {
                isPortFieldIsDataPortOrNull = false;
            }

            var initializer = new NodeTypeMenuBuilder { NodeEditor = OwnerEditor, Validator = ComponentFilter };

            // Closes over index and fieldAssignor from this call; only TypedMenuItem entries add a
            // component, and a menu context is passed only for ItemBindingAdapter items.
            void OnMenuItemSelected(AdvancedMenuItem option)
            {
                switch (option)
                {
                    case TypedMenuItem data:
                        AddNodeComponent(data.ItemType, index, (option as ItemBindingAdapter)?.MenuContext, fieldAssignor);
                        break;
                }
            }

            void OnScriptSelected(AssemblyInfo assemblyInfo, ScriptTypeItem scriptItem, SelectScriptWindow selectScriptWindow)
            {
                // With no assembly chosen, falls back to the default generated assembly name and
                // path.
                if (assemblyInfo == null)
                {
                    var assemblyName = AssemblyInfo.DefaultName;
                    var assemblyPath = GeneratorHelper.GetGeneratedAssemblyName(assemblyName);
                    assemblyInfo = new AssemblyInfo(assemblyName, assemblyPath, true);
                }

                if (assemblyInfo.IsNew)
                {
                    // Cache new script assembly
                    ScriptableSingleton<UserSettings>.instance.SetSelectedGenerateAssembly(assemblyInfo.Path);
                }

                var targetMember = scriptItem.targetType;
                var memberIdentifier = GeneratorHelper.GetMemberIdentifier(targetMember);
                var scriptFile = new ScriptFile(assemblyInfo);

                // Resolve the existing script.
                var existingScript = scriptFile.FindScript(memberIdentifier, scriptItem.scriptKind);

                // An existing script is resolved to a type and added immediately.
                if (existingScript != null)
                {
                    var type = Core.TypeNameResolver.GetType(assemblyInfo.Name, ScriptBase.DefaultNamespace, existingScript.ScriptName, out _);
                    AddNodeComponent(type, index, null, fieldAssignor);
                }
                else
                {
                    // No script yet, generate
                    var newScript = GeneratorHelper.CreateScript(targetMember, scriptItem.scriptKind);

                    var cache = NewScriptCache.GetInstance();
                    cache.cachedTarget = ComponentsProperty.serializedObject.targetObject;
                    cache.cachedName = ComponentsProperty.propertyPath;
                    cache.selectedIndex = index;
                    cache.isValid = useDefaultFlag;
                    cache.sourceType = new SerializableType(scriptFile.AssemblyName, ScriptBase.DefaultNamespace, newScript.ScriptName);
                    cache.FieldAssignor = fieldAssignor;

                    scriptFile.AddScript(newScript);
                    scriptFile.Save();
                }

                selectScriptWindow.Close();
            }

            initializer.ShowTypeSelector(screenPosition, isPortFieldIsDataPortOrNull,
                OnMenuItemSelected, OnScriptSelected, 
                fieldAssignor, menuNameType, onCreateAdditionalComponents);
        }

        /// <summary>
        /// Shows context menu to add or paste a node component to this list
        /// </summary>
        /// <param name="rect">parent rect</param>
        /// <param name="menu">DropdownMenu to append actions to</param>
        internal void BuildContextMenu(Rect rect, DropdownMenu menu)
        {
            // Adds a separator only when earlier handlers already put items in the menu.
            if (menu.MenuItems().Count > 0)
            {
                menu.AppendSeparator();
            }

            // Show add and paste menu
            menu.AppendAction(L10n.Tr(StringTable.GetString212()), evt => ShowCreateMenu(rect, -1), DropdownMenuAction.Status.Normal);
            // The paste entry's status is re-evaluated for the menu and is disabled when the
            // clipboard holds nothing pasteable.
            menu.AppendAction(L10n.Tr(StringTable.GetString213()), evt => PasteComponent(-1), evt =>
            {
                return CanPasteComponent() ? DropdownMenuAction.Status.Normal : DropdownMenuAction.Status.Disabled;
            });
        }

        void ShowContextMenu(ContextualMenuPopulateEvent evt)
        {
            var menu = evt.menu;
            var element = evt.target as VisualElement;
            // Anchors at the clicked element's bounds; StopPropagation keeps ancestor elements
            // from adding their own entries.
            BuildContextMenu(element.worldBound, menu);
            evt.StopPropagation();
        }

        /// <summary>
        /// Linear scan of the array; returns -1 when no element has the id, so RefreshList's check
        /// costs one scan per row.
        /// </summary>
        int GetIndex(long uniqueId)
        {
            for (var i = 0; i < ComponentsProperty.arraySize; i++)
            {
                var id = ManagedReferenceEditor<ComponentItem>.GetId(ComponentsProperty.GetArrayElementAtIndex(i));
                if (id == uniqueId)
                {
                    return i;
                }
            }

            return -1;
        }

        void RemoveComponent(long uniqueId)
        {
            if (!selectorsById.TryGetValue(uniqueId, out var item))
                return;
            item.RemoveFromHierarchy();
            selectorsById.Remove(uniqueId);
        }

        void RefreshList()
        {
            // Ids are collected first and removed afterwards, because the dictionary cannot be
            // changed while it is enumerated.
            var removes = new List<long>();
            foreach (var keyValuePair in selectorsById)
            {
                var index = GetIndex(keyValuePair.Key);
                if (index == -1)
                {
                    removes.Add(keyValuePair.Key);
                }
            }
            foreach(var remove in removes)
            {
                RemoveComponent(remove);
            }

            // The explicit argument selects the indexed overload; a bare RefreshList() call
            // resolves to this parameterless one.
            RefreshList(0);

            // The class toggles on when at least one row remains.
            _elements.EnableInClassList(StringTable.GetString214(), _elements.childCount != 0);
        }

        /// <summary>
        /// Walks the array from startingIndexOffset; e.g. inserting N at 1 into [A,B] gives
        /// [A,N,B]: N gets a new row, B's index changes from 1 to 2 so it is rebound, and both are
        /// placed at their new positions.
        /// </summary>
        void RefreshList(int startingIndexOffset = 0)
        {
            for (var i = startingIndexOffset; i < ComponentsProperty.arraySize; i++)
            {
                var prop = ComponentsProperty.GetArrayElementAtIndex(i);
                var id = ManagedReferenceEditor<ComponentItem>.GetId(prop);
                var updateProp = false;

                if (!selectorsById.TryGetValue(id, out var item))
                {
                    item = new NodeComponentSelector(this, RemoveTypeGraphListItem);
                    selectorsById.Add(id, item);
                    updateProp = true;
                }
                else if (item.SelectedIndex != i)
                {
                    updateProp = true;
                }

                item.SelectedIndex = i;

                if (updateProp)
                {
                    item.BindProperty(prop);
                }

                // Re-inserting a row that is already a child moves it to position i.
                if (item.parent == null || _elements.IndexOf(item) != i)
                {
                    _elements.Insert(i, item);
                }
            }
        }

        /// <summary>
        /// Remove specified sub-graph list item from this list
        /// </summary>
        /// <param name="index"></param>
        void RemoveTypeGraphListItem(int index)
        {
            // remove element
            ComponentsProperty.serializedObject.Update();

            var prop = ComponentsProperty.GetArrayElementAtIndex(index);
            var id = ManagedReferenceEditor<ComponentItem>.GetId(prop);
            // Wires attached to the element are deleted before the element itself.
            OwnerEditor.GraphEditor.DeleteWireFromConnectionProperty(prop);

            ComponentsProperty.DeleteArrayElementAtIndex(index);
            ComponentsProperty.serializedObject.ApplyModifiedProperties();

            RemoveComponent(id);

            // Rows before the removed index are unchanged, so the refresh starts there.
            RefreshList(index);
        }

        void OnComponentsChanged(SerializedProperty property)
        {
            // Changes to the property trigger a full reconcile, including removal of rows whose
            // ids disappeared.
            RefreshList();
        }
    }
}
