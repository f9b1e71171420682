/*
 * Displays and edits a reference to a function definition identified by an owner object and a
 * unique id, bound to a serialized property through a forwarding binding. The shown text is the
 * definition's name looked up in the owner, with the owner's name appended when the owner is not
 * the graph being inspected. Clicking selects or pings the owner, and double-clicking opens it.
 * Dropping a target assigns it and raises Dropped. While a target is set and the field is on a
 * panel, it keeps a serialized-object scope on the owner and watches the owner's blackboard item
 * list, so renames there refresh the text.
 */
using System;
using Controls;
using Localization;
using LogicToolkit;
using LogicToolkit.Editors;
using Metadata;
using PropertyDrawers;
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.UIElements;
using DropTargetManipulator = PropertyDrawers.DropTargetManipulator;

namespace Reflection
{
    internal partial class GraphObjectField : LabeledField
    {
        private TextElement description;
        /// <summary>
        /// True only while a drop is being written, so TargetChanged listeners can tell a drop
        /// apart from other changes.
        /// </summary>
        private bool isConnecting;
        private SerializedObjectScope serializedObjectScope;
        private PanelAttachManipulator refreshManipulator;
        private DropTargetManipulator dropManipulator;
        private ForwardingBinding<Internal.OwnerIdKey, OwnerIdProperty> binding;
        private GraphView graphView;
        private Core.IControllerHost graphAsset;

        public event Action<DragDropContext> Dropped;

        public event Action<UnityEngine.Object, UniqueId, bool> TargetChanged;

        /// <summary>
        /// Both read the binding's current value each time, so they follow the serialized property
        /// and are never cached.
        /// </summary>
        public UnityEngine.Object Target => binding.Value().Owner;

        public UniqueId TargetId => binding.Value().Id;

        /// <summary>
        /// Forwards to the drop manipulator, so a filter set here decides which drags the inner
        /// element accepts.
        /// </summary>
        public Func<DragDropContext, bool> DropFilter {
            get => dropManipulator.acceptFilter;
            set => dropManipulator.acceptFilter = value;
        }

        public GraphObjectField(SerializedProperty property) : this(null, property)
        {
        }

        public GraphObjectField(string label, SerializedProperty property) : base(label, null)
        {
            isConnecting = false;
            AddToClassList(GraphAssetField.GraphAssetUssClass);
            AddToClassList(ObjectField.ussClassName);
            GetLabelElement().AddToClassList(GraphAssetField.ContentUssClass);
            GetInputElement().AddToClassList(GraphAssetField.GraphAssetInputUssClass);
            GetInputElement().AddToClassList(ObjectField.inputUssClassName);

            // The binding calls OnTargetChanged whenever the owner and id pair changes, which
            // refreshes the text and raises TargetChanged.
            binding = new ForwardingBinding<Internal.OwnerIdKey, OwnerIdProperty>(new OwnerIdProperty(property), OnTargetChanged);
            this.AddManipulator(binding);

            VisualElement inner = new();
            inner.AddToClassList(StringTable.GetString248());
            inner.AddToClassList(StringTable.GetString548());
            GetInputElement().Add(inner);
            inner.RegisterCallback<MouseDownEvent>(OnMouseDown);

            description = new TextElement {
                pickingMode = PickingMode.Ignore,
            };
            description.AddToClassList(StringTable.GetString251());
            inner.Add(description);

            RegisterCallback<AttachToPanelEvent>(OnAttachToPanel);
            RegisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);

            dropManipulator = new DropTargetManipulator(OnDragPerform);
            inner.AddManipulator(dropManipulator);

            // The host that owns the property. It is used only to decide whether the owner name is
            // appended to the description.
            graphAsset = property.serializedObject.targetObject as Core.IControllerHost;
            name = PropertyFieldUtility.BuildPropertyKey(property);
            GetLabelElement().tooltip = property.tooltip;
            InitializeAlignment();
        }

        private void OnAttachToPanel(AttachToPanelEvent _)
        {
            // The enclosing graph view is resolved on attach and used by OnMouseDown to reach the
            // editor window.
            graphView = GetFirstOfType<GraphView>();
            UpdateRefreshManipulator(binding.Value().Owner);
            RefreshDescription();
        }

        private void OnDetachFromPanel(DetachFromPanelEvent _)
        {
            if (serializedObjectScope != null)
            {
                serializedObjectScope.Dispose();
                serializedObjectScope = null;
            }
        }

        private void OnTargetChanged(Internal.OwnerIdKey _)
        {
            RefreshDescription();
            NotifyTargetChanged();
        }

        private void UpdateRefreshManipulator(UnityEngine.Object owner)
        {
            // Keeps the existing watch when the owner has not changed, so repeated attach or
            // target events do not rebuild it.
            if (serializedObjectScope != null && serializedObjectScope.SerializedObject.targetObject == owner) return;
            if (refreshManipulator != null)
            {
                refreshManipulator.ClearTarget();
                refreshManipulator = null;
            }
            // A null owner leaves no watcher, and an owner that is neither a graph host nor an
            // event interface asset also ends without one because blackboard stays null.
            if (owner == null) return;
            serializedObjectScope = SerializedObjectCache.Acquire(owner);
            SerializedProperty blackboard = null;
            // A graph host keeps its blackboard under its target field, while an event interface
            // asset keeps it at the top level.
            if (owner is Core.IControllerHost)
            {
                SerializedProperty targetField = LogicEditorWindow.FindTargetFieldProperty(serializedObjectScope.SerializedObject);
                blackboard = targetField.FindPropertyRelative(LogicController.GetBlackboardPropertyName());
            }
            else if (owner is EventInterfaceAsset)
            {
                blackboard = serializedObjectScope.SerializedObject.FindProperty(EventInterfaceAsset.GetBlackboardPropertyName());
            }
            if (blackboard == null) return;
            SerializedProperty items = blackboard.FindPropertyRelative(Internal.IdentifiedList<UniqueId, Internal.FunctionDefinition>.Label());
            refreshManipulator = new PanelAttachManipulator(items, OnReferencesChanged);
            this.AddManipulator(refreshManipulator);
        }

        private void NotifyTargetChanged()
        {
            Internal.OwnerIdKey target = binding.Value();
            // Listeners receive isConnecting so they can react differently to drops. The refresh
            // watch is moved to the new owner afterwards.
            TargetChanged?.Invoke(target.Owner, target.Id, isConnecting);
            UpdateRefreshManipulator(target.Owner);
        }

        private void RefreshDescription()
        {
            Internal.OwnerIdKey target = binding.Value();
            UnityEngine.Object owner = target.Owner;
            Internal.FunctionDefinitionMap table = null;
            // Only owners that implement INodeFactory can resolve the id. Any other owner, a null
            // owner, or an unknown id falls through to the localized placeholder text.
            if (owner is Internal.INodeFactory provider)
            {
                table = provider.CreateNode();
            }
            if (table != null && table.TryGetById(target.Id, out Internal.FunctionDefinition entry))
            {
                string text = entry.GetName();
                Core.IControllerHost ownerGraph = owner as Core.IControllerHost;
                // The owner name is appended when the owner is a graph host other than graphAsset,
                // an event interface asset, or a LogicAsset. For example, a definition in the
                // inspected graph that is not a LogicAsset shows only its name.
                if (!((ownerGraph is null || ReferenceEquals(ownerGraph, graphAsset)) && owner is not EventInterfaceAsset) || owner is LogicAsset)
                {
                    text = string.Concat(text, StringTable.GetString199(), owner.name, StringTable.GetString200());
                }
                description.text = text;
            }
            else
            {
                description.text = L10n.Tr(StringTable.GetString122());
            }
        }

        private void OnMouseDown(MouseDownEvent evt)
        {
            // Only left clicks are handled, and other buttons return before propagation is
            // stopped.
            if (evt.button != 0) return;
            UnityEngine.Object owner = binding.Value().Owner;
            if (owner != null)
            {
                // A plain single click on a target in the open graph selects that event in the
                // editor window, and any other owner is pinged. A shift or ctrl single click does
                // nothing.
                if (evt.clickCount == 1)
                {
                    bool addToSelection = evt.shiftKey || evt.ctrlKey;
                    if (!addToSelection)
                    {
                        if (owner == graphView.GetGraphEditor().GetGraphProperty().serializedObject.targetObject)
                        {
                            GraphEditor graphEditor = graphView.GetGraphEditor();
                            LogicEditorWindow window = graphEditor.GetEditorWindow();
                            window.SelectEventById(binding.Value().Id);
                        }
                        else
                        {
                            EditorGUIUtility.PingObject(owner);
                        }
                    }
                }
                else if (evt.clickCount == 2)
                {
                    // ExitGUI ends the current GUI pass by throwing, so selectionLocked is reset
                    // in finally to make sure it never stays set.
                    try
                    {
                        LogicEditorWindow.selectionLocked = true;
                        Selection.activeObject = owner;
                        if (owner is IGraphObject graphObject)
                        {
                            GraphEditor graphEditor = graphView.GetGraphEditor();
                            LogicEditorWindow window = graphEditor.GetEditorWindow();
                            window.SetGraphObject(graphObject);
                        }
                        else
                        {
                            AssetDatabase.OpenAsset(owner);
                        }
                        GUIUtility.ExitGUI();
                    }
                    finally
                    {
                        LogicEditorWindow.selectionLocked = false;
                    }
                }
            }

            evt.StopPropagation();
        }

        private void OnDragPerform(DragPerformEvent _, DragDropContext context)
        {
            // The previous flag is restored in finally. A TargetChanged raised inside SetValue
            // therefore carries true, while Dropped fires only after the flag is restored.
            bool wasConnecting = isConnecting;
            try
            {
                isConnecting = true;
                binding.SetValue(context.Target);
            }
            finally
            {
                isConnecting = wasConnecting;
            }
            Dropped?.Invoke(context);
        }

        /// <summary>
        /// Fires when the watched blackboard item list changes, so a renamed or removed definition
        /// updates the shown text.
        /// </summary>
        private void OnReferencesChanged(SerializedProperty _)
        {
            RefreshDescription();
        }
    }
}
