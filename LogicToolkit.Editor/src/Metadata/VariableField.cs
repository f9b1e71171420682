/*
 * Shows and edits a reference to either a blackboard variable or a function-start parameter, which
 * is stored in a serialized property wrapped by VariableReferenceProperty. When the element is
 * attached inside a GraphView, it resolves the reference. It picks the serialized object that owns
 * the target (the selected asset, the graph owner, a data-linked blackboard asset or an external
 * object), scans its serialized list for the matching id, and keeps the match in _variable. The
 * match drives the label, the icon, the computed value type, and an error box shown when that type
 * is not assignable to the declared type. Watchers re-run the resolution when the referenced name
 * changes, the entry is deleted, the owning object changes, play mode changes or the field's own
 * property changes. Detaching releases the cached serialized object, the watcher and the
 * subscriptions.
 */
using System;
using System.Collections.Generic;
using App.Blackboard.Data;
using Connectors;
using Controls;
using Localization;
using LogicToolkit;
using LogicToolkit.Editors;
using PropertyDrawers;
using Reflection;
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.UIElements;

namespace Metadata
{
    /// <summary>
    /// Resolution state is paired: _findReference keeps the acquired serialized object alive while
    /// _variable points into it, and RemoveAllPopoverField releases both before any new lookup.
    /// </summary>
    internal class VariableField : VisualElement
    {
        /// <summary>
        /// All reads of the reference's source, ids and referenced object go through this wrapper,
        /// and drops write back through it.
        /// </summary>
        private readonly VariableReferenceProperty _state;
        private readonly LabeledField _objectField;
        private readonly Image _icon;
        private readonly TextElement _name;
        private readonly VisualElement _propertiesRoot;
        /// <summary>
        /// Exists only while the reference is a blackboard variable with an External source;
        /// Refresh creates and removes it.
        /// </summary>
        private InputFieldElementBase _inputField;
        /// <summary>
        /// Cache scope for the object that owns the resolved variable; it is disposed and replaced
        /// on every ConnectToWindow call.
        /// </summary>
        private SerializedObjectScope _findReference;
        /// <summary>
        /// Serialized property of the matched blackboard entry or function parameter; null whenever
        /// the reference is unresolved.
        /// </summary>
        private SerializedProperty _variable;
        /// <summary>
        /// Set only for function parameters, where it is the same property as _variable; its
        /// Changed events drive type updates.
        /// </summary>
        private SerializedProperty _controllerProperty;
        /// <summary>
        /// The same key instance must be passed to Unsubscribe that was passed to Subscribe, so it
        /// is kept alongside _controllerProperty.
        /// </summary>
        private SerializedPropertyKey _controllerEventTracker;
        /// <summary>
        /// True only after a resolved variable has received its source icon; mouse clicks on the
        /// button are ignored while false.
        /// </summary>
        private bool _isShowIcon;
        private Type _originType;
        private readonly DragDropManipulator _dragAndDropManipulator;
        private GraphView _window;
        private HelpBox _showLogicEditorHelpBox;
        /// <summary>
        /// Handlers receive the new value type only on notified changes, meaning drops and
        /// controller property edits, not attach-time resolution.
        /// </summary>
        private Action<Type> _onChanged;
        private string _displayName;
        /// <summary>
        /// Last computed value type of the resolved variable; UpdateVariableType compares against
        /// it to detect a change.
        /// </summary>
        private Type _variableType;
        private HelpBox _typeMismatchHelpBox;
        /// <summary>
        /// At most one watcher is added per resolution, and every one is removed at the start of
        /// the next.
        /// </summary>
        private readonly List<PropertyValueWatcher> _popoverFields = new List<PropertyValueWatcher>();
        /// <summary>
        /// Instance id of an owning object other than this field's own target, registered with
        /// EditorCallbackScheduler; 0 means nothing is registered.
        /// </summary>
        private int _lastParentFetchInstanceId;
        /// <summary>
        /// True between attach and detach, so scheduled and play-mode callbacks that arrive after
        /// detaching do nothing.
        /// </summary>
        private bool _isConnectedToWindow;
        /// <summary>
        /// Guard held while a watcher is built and added, so any ConnectToWindow call raised during
        /// that step returns at once instead of tearing down the watcher being added.
        /// </summary>
        private bool _ignoreWindowConnect;

        /// <summary>
        /// The visual element representing the content of the field.
        /// </summary>
        public VisualElement GetObjectField() => _objectField;

        /// <summary>
        /// This input element hosts the clickable button that holds the icon and the name.
        /// </summary>
        public VisualElement GetObjectFieldInput() => _objectField.GetInputElement();

        /// <summary>
        /// The type of the variable.
        /// </summary>
        public Type GetDeclaredType() => _originType;

        /// <summary>
        /// Keeps the drop filter and the mismatch box in step with the declared type; for example,
        /// declaring float while the variable holds int shows the error, because float is not
        /// assignable from int.
        /// </summary>
        public void SetDeclaredType(Type value)
        {
            _originType = value;
            _dragAndDropManipulator.acceptedType = value;
            OriginTypeChanged();
        }

        /// <summary>
        /// Builds only the visual tree and the hooks; nothing is resolved until the element is
        /// attached to a panel.
        /// </summary>
        public VariableField(SerializedProperty variable, string label, VisualElement propertiesRoot = null)
        {
            _state = new VariableReferenceProperty(variable);

            _objectField = new LabeledField(label, null);
            _objectField.InitializeAlignment();
            Add(_objectField);
            _objectField.AddToClassList(GraphAssetField.GraphAssetUssClass);
            _objectField.AddToClassList(ObjectField.ussClassName);
            _objectField.GetLabelElement().AddToClassList(GraphAssetField.ContentUssClass);
            _objectField.GetInputElement().AddToClassList(GraphAssetField.GraphAssetInputUssClass);
            _objectField.GetInputElement().AddToClassList(ObjectField.inputUssClassName);

            // When a caller supplies propertiesRoot, the External input field goes there instead
            // of inside this element.
            _propertiesRoot = propertiesRoot;
            if (_propertiesRoot == null)
            {
                _propertiesRoot = new VisualElement();
                Add(_propertiesRoot);
            }

            // The button takes both clicks and drops, so the icon and name are placed inside it.
            var button = new VisualElement();
            button.AddToClassList(StringTable.GetString248());
            button.AddToClassList(StringTable.GetString249());
            _objectField.GetInputElement().Add(button);
            button.RegisterCallback<MouseDownEvent>(OnMouseDownButton);

            _icon = new Image
            {
                scaleMode = ScaleMode.ScaleToFit
            };
            _icon.AddToClassList(StringTable.GetString250());
            button.Add(_icon);

            // Picking is ignored so that mouse events reach the button beneath the text.
            _name = new TextElement
            {
                pickingMode = PickingMode.Ignore,
            };
            _name.AddToClassList(StringTable.GetString251());
            button.Add(_name);

            // The accepted type stays null until SetDeclaredType is called.
            _dragAndDropManipulator = new DragDropManipulator(null, OnDropObject);
            button.AddManipulator(_dragAndDropManipulator);

            // Attach triggers resolution and detach triggers teardown, so the resolved state only
            // lives while the element is on a panel.
            RegisterCallback<AttachToPanelEvent>(OnAttachToWindow);
            RegisterCallback<DetachFromPanelEvent>(OnDetachFromWindow);

            // The manipulator watches the reference property itself and calls OnChangedProperty,
            // which re-resolves after outside edits.
            var inspectorUpdateManipulator =
                new PanelAttachManipulator(variable, OnChangedProperty);
            this.AddManipulator(inspectorUpdateManipulator);
        }

        /// <summary>
        /// Only registered on the icon for DataLink and External sources, whose names can change.
        /// When the data link lookup or the referenced object fails, no tooltip is set and the
        /// event keeps propagating.
        /// </summary>
        private void OnTooltip(TooltipEvent evt)
        {
            switch (_state.BlackboardSource)
            {
                case BlackboardSource.DataLink:
                    if (_window == null)
                        return;

                    var controller = _window.GetGraphEditor().GetNodeGraph().LogicController;
                    if (controller != null &&
                        controller.BlackboardDataLink.TryGet(_state.UniqueId,
                            out BlackboardDataLinkReference blackboardDataLinkReference))
                    {
                        evt.tooltip = blackboardDataLinkReference.Name;
                        // The tooltip is anchored to the bounds of the element under the pointer.
                        evt.rect = (evt.target as VisualElement).worldBound;
                        evt.StopPropagation();
                    }

                    break;
                case BlackboardSource.External:
                    var graphAsset = _state.ReferencedObject;
                    if (graphAsset != null)
                    {
                        evt.tooltip = graphAsset.name;
                        evt.rect = (evt.target as VisualElement).worldBound;
                        evt.StopPropagation();
                    }

                    break;
            }
        }

        /// <summary>
        /// Resets the icon to hidden with no tooltip. Unregistering here keeps UpdateName from
        /// stacking several OnTooltip handlers, since it registers one on each call.
        /// </summary>
        private void ClearIcon()
        {
            _icon.style.display = DisplayStyle.None;
            _icon.tooltip = StringTable.GetString0();
            _icon.image = null;
            _icon.UnregisterCallback<TooltipEvent>(OnTooltip);
            _isShowIcon = false;
        }

        /// <summary>
        /// The order of the steps matters: Refresh places the input field, ConnectToWindow resolves
        /// _variable, and UpdateName then reads it.
        /// </summary>
        private void OnAttachToWindow(AttachToPanelEvent evt)
        {
            _isConnectedToWindow = true;
            // Without a GraphView ancestor, ConnectToWindow returns early, so the field stays
            // unresolved.
            _window = this.GetFirstOfType<GraphView>();
            if (_window != null)
            {
                // StyleKeyword.Null clears the inline display value so the stylesheet decides
                // again.
                _objectField.GetInputElement().style.display = StyleKeyword.Null;
                if (_showLogicEditorHelpBox != null)
                    _showLogicEditorHelpBox.RemoveFromHierarchy();
            }
            else
            {
                // Outside a graph view, the input is hidden and a help box is shown instead. The
                // box is created once and reused on later attaches.
                _objectField.GetInputElement().style.display = DisplayStyle.None;
                if (_showLogicEditorHelpBox == null)
                {
                    _showLogicEditorHelpBox = new HelpBox(L10n.Tr(StringTable.GetString252()),
                        HelpBoxMessageType.None)
                    {
                        style =
                        {
                            flexGrow = 1,
                            flexShrink = 1,
                            marginTop = 0,
                            marginBottom = 0
                        }
                    };
                }

                _objectField.Add(_showLogicEditorHelpBox);
            }


            Refresh(false);
            ConnectToWindow(false);
            UpdateName();
            // Removing before adding keeps repeated attaches from subscribing the handler twice.
            EditorApplication.playModeStateChanged -= OnPlayModeStateChanged;
            EditorApplication.playModeStateChanged += OnPlayModeStateChanged;
            // Restores the controller subscription dropped by OnDetachFromWindow, reusing the
            // existing tracker key.
            if (_controllerProperty != null)
            {
                SerializedPropertyEvents.Unsubscribe(_controllerEventTracker,
                    SerializedPropertyEventType.Changed, OnChangedVariableType);
                SerializedPropertyEvents.Subscribe(_controllerEventTracker,
                    SerializedPropertyEventType.Changed, OnChangedVariableType);
            }
        }

        /// <summary>
        /// Play mode changes can replace target data, so the lookup is redone with applyData true,
        /// which refreshes cached serialized objects before searching.
        /// </summary>
        private void OnPlayModeStateChanged(PlayModeStateChange obj)
        {
            if (!_isConnectedToWindow)
            {
                return;
            }

            ConnectToWindow(true);
            UpdateName();
        }

        /// <summary>
        /// Only an External blackboard source needs the extra object field for the referenced
        /// player; for every other source the field is removed. With applyData true it is
        /// disconnected before removal.
        /// </summary>
        private void Refresh(bool applyData = false)
        {
            if (_state.VariableSource == VariableSource.Blackboard &&
                _state.BlackboardSource == BlackboardSource.External)
            {
                if (_inputField == null)
                {
                    _inputField = InputFieldElementUtility.CreateElement(_state.targetProperty,
                        typeof(InputField<LogicPlayerBase>), null);
                    _propertiesRoot.Add(_inputField);
                }
            }
            else
            {
                if (_inputField != null)
                {
                    if (applyData)
                    {
                        _inputField.Disconnect();
                    }

                    _inputField.RemoveFromHierarchy();
                    _inputField = null;
                }
            }
        }

        /// <summary>
        /// Resolves the reference from scratch. It clears the previous state, finds the owning
        /// blackboard or node list for the current source, matches by id, then registers change
        /// tracking and a watcher for the match. With applyData true, each acquired serialized
        /// object is updated from its target before it is read.
        /// </summary>
        private void ConnectToWindow(bool applyData = false)
        {
            if (_ignoreWindowConnect)
                return;

            if (_window == null)
                return;

            var flowGraph = _window.GetGraphEditor().GetNodeGraph();

            // Releases the watcher, _variable, _findReference and any scheduled callback, so every
            // lookup starts unresolved.
            RemoveAllPopoverField();
            var source = _state.VariableSource;
            // try to find variable reference
            UnityEngine.Object compareObject;
            switch (source)
            {
                case VariableSource.Blackboard:
                {
                    SerializedProperty blackboardProperty = null;
                    switch (_state.BlackboardSource)
                    {
                        // Root and Private both read the selected target's field, but from
                        // different properties: the blackboard and the backup blackboard.
                        case BlackboardSource.Root:
                        {
                            var assetObject = _window.GetGraphEditor().GetEditorWindow().GetSelectedTarget();
                            if (assetObject != null)
                            {
                                _findReference = SerializedObjectCache.Acquire(assetObject);
                                if (applyData)
                                {
                                    _findReference.SerializedObject.Update();
                                }

                                var asset = LogicEditorWindow.FindTargetFieldProperty(_findReference.SerializedObject);
                                blackboardProperty = asset.FindPropertyRelative(LogicController.GetBlackboardPropertyName());
                            }

                            break;
                        }
                        case BlackboardSource.Private:
                        {
                            var assetObject = _window.GetGraphEditor().GetEditorWindow().GetSelectedTarget();
                            if (assetObject != null)
                            {
                                _findReference = SerializedObjectCache.Acquire(assetObject);
                                if (applyData)
                                {
                                    _findReference.SerializedObject.Update();
                                }

                                var asset = LogicEditorWindow.FindTargetFieldProperty(_findReference.SerializedObject);
                                blackboardProperty =
                                    asset.FindPropertyRelative(LogicController.BackupBlackboardPropertyName());
                            }

                            break;
                        }
                        // A Local variable lives in the current graph's own blackboard, which is
                        // found inside the graph owner through GetLogicController.
                        case BlackboardSource.Local:
                        {
                            var graph = flowGraph.Owner;
                            if (graph != null)
                            {
                                _findReference = SerializedObjectCache.Acquire(graph);
                                if (applyData)
                                {
                                    _findReference.SerializedObject.Update();
                                }

                                var editor = GetLogicController(_findReference.SerializedObject, flowGraph);
                                if (editor != null)
                                {
                                    blackboardProperty = editor.FindPropertyRelative(NodeGraph.BlackboardPropertyName());
                                }
                            }

                            break;
                        }
                        // A DataLink entry is looked up by UniqueId in the controller, and its
                        // blackboard asset is searched directly.
                        case BlackboardSource.DataLink:
                        {
                            var graphAsset = flowGraph.LogicController;
                            if (graphAsset != null &&
                                graphAsset.BlackboardDataLink.TryGet(_state.UniqueId,
                                    out var blackboardAssetReference))
                            {
                                var asset = blackboardAssetReference.BlackboardAsset;
                                if (asset != null)
                                {
                                    _findReference = SerializedObjectCache.Acquire(asset);
                                    if (applyData)
                                    {
                                        _findReference.SerializedObject.Update();
                                    }

                                    blackboardProperty = _findReference.SerializedObject.FindProperty(
                                        BlackboardAsset.BlackboardPropertyName());
                                }
                            }

                            break;
                        }
                        // An External reference reads the blackboard of the object held in the
                        // reference itself.
                        case BlackboardSource.External:
                        {
                            UnityEngine.Object fieldValue = _state.ReferencedObject;
                            if (fieldValue != null)
                            {
                                _findReference = SerializedObjectCache.Acquire(fieldValue);
                                if (applyData)
                                {
                                    _findReference.SerializedObject.Update();
                                }

                                var asset = LogicEditorWindow.FindTargetFieldProperty(_findReference.SerializedObject);
                                blackboardProperty = asset.FindPropertyRelative(LogicController.GetBlackboardPropertyName());
                            }

                            break;
                        }
                    }

                    // Entries are compared by their managed-reference id with _state.Id, and the
                    // first match wins.
                    if (blackboardProperty != null)
                    {
                        var serializeReferences = blackboardProperty.FindPropertyRelative(Blackboard.GetVariablesPropertyName())
                            .FindPropertyRelative(Internal.IdentifiedList<long,
                                Internal.BlackboardEntry>.Label());
                        for (int i = 0; i < serializeReferences.arraySize; i++)
                        {
                            var itemProperty = serializeReferences.GetArrayElementAtIndex(i);
                            var id = ManagedReferenceEditor<VariableDrawer>.GetId(itemProperty);
                            if (_state.Id == id)
                            {
                                _variable = itemProperty;
                                OnVariableChanged(_variable);
                                break;
                            }
                        }
                    }

                    break;
                }
                // Only the first FunctionStartNode found in the graph's node list is searched. Its
                // parameters are compared by UniqueId.
                case VariableSource.FunctionParameter:
                {
                    compareObject = flowGraph.Owner;

                    if (compareObject != null)
                    {
                        _findReference = SerializedObjectCache.Acquire(compareObject);
                        if (applyData)
                        {
                            _findReference.SerializedObject.Update();
                        }

                        var editor = GetLogicController(_findReference.SerializedObject, flowGraph);
                        if (editor != null)
                        {
                            var nodes = editor.FindPropertyRelative(NodeGraph.GetNodesPropertyName());
                            var serializeReferences = nodes.FindPropertyRelative(Internal.IdentifiedList<long,
                                Internal.NodeRecord>.Label());
                            for (int i = 0; i < serializeReferences.arraySize; i++)
                            {
                                var itemProperty = serializeReferences.GetArrayElementAtIndex(i);
                                var nodeProperty = ManagedReferenceEditor<NodeItem>.FindReferenceProperty(itemProperty);
                                var node = nodeProperty.managedReferenceValue as Node;
                                if (node is FunctionStartNode)
                                {
                                    var parameters =
                                        nodeProperty.FindPropertyRelative(nameof(FunctionStartNode._Parameters));
                                    var parameterList =
                                        parameters.FindPropertyRelative(Internal.IdentifiedList<UniqueId,
                                            Core.OutputDataVariable>.Label());
                                    for (int j = 0; j < parameterList.arraySize; j++)
                                    {
                                        var parameterProperty = parameterList.GetArrayElementAtIndex(j);
                                        var wrapper = ReferenceFieldBase<TypedPortDrawer>.CreateNodeReference(parameterProperty);
                                        if (_state.UniqueId == wrapper.GetValue())
                                        {
                                            _variable = parameterProperty;
                                            OnVariableChanged(_variable);
                                        }
                                    }

                                    break;
                                }
                            }
                        }
                    }

                    break;
                }
            }

            // If the variable came from an object other than this field's own target, changes to
            // that object are scheduled to re-run the lookup. When the owner is the field's own
            // target, or nothing was acquired, the id stays 0 and nothing is scheduled.
            compareObject = _state.property.serializedObject.targetObject;
            var parentObject = _findReference?.SerializedObject?.targetObject;
            if (parentObject != null && compareObject != parentObject)
            {
                _lastParentFetchInstanceId = parentObject.GetInstanceID();
            }
            else
            {
                _lastParentFetchInstanceId = 0;
            }

            if (_lastParentFetchInstanceId != 0)
            {
                EditorCallbackScheduler.Schedule(_lastParentFetchInstanceId, OnObjectChanged);
            }

            // The watcher is added only for a resolved variable, under the guard against
            // re-entrant ConnectToWindow calls.
            if (_variable != null)
            {
                _ignoreWindowConnect = true;
                try
                {
                    var item = new PropertyValueWatcher(this, source, _variable);
                    _popoverFields.Add(item);
                    Add(item);
                }
                finally
                {
                    _ignoreWindowConnect = false;
                }
            }
        }

        /// <summary>
        /// Drops any earlier controller subscription and records the property as the controller
        /// only for function parameters, then subscribes to its Changed events. It recomputes the
        /// type without notifying handlers. A null argument, as passed from RemoveAllPopoverField,
        /// resets the type to null.
        /// </summary>
        private void OnVariableChanged(SerializedProperty value)
        {
            if (_controllerProperty != null)
            {
                SerializedPropertyEvents.Unsubscribe(_controllerEventTracker,
                    SerializedPropertyEventType.Changed, OnChangedVariableType);

                _controllerProperty = null;
            }

            // If reading the source throws ObjectDisposedException, the method stops without
            // subscribing and without updating the type.
            try
            {
                if (_state.VariableSource == VariableSource.FunctionParameter)
                {
                    _controllerProperty = value;
                }
            }
            catch (ObjectDisposedException)
            {
                return;
            }

            if (_controllerProperty != null)
            {
                _controllerEventTracker = new SerializedPropertyKey(_controllerProperty);
                SerializedPropertyEvents.Subscribe(_controllerEventTracker,
                    SerializedPropertyEventType.Changed, OnChangedVariableType);
            }

            UpdateVariableType(false);
        }

        /// <summary>
        /// Maps a serialized object and a graph to the managed-reference property of that graph's
        /// data. Controller hosts return the root graph for a LogicGraph, or else the subgraph
        /// whose id matches fg.graphData.Id. Function graph assets use the alternate target
        /// property. Any other target, or a missing match, returns null.
        /// </summary>
        private static SerializedProperty GetLogicController(SerializedObject serializedObject, NodeGraph fg)
        {
            SerializedProperty result = null;
            var target = serializedObject.targetObject;
            if (target is Core.IControllerHost)
            {
                var serializedProperty = LogicEditorWindow.FindTargetFieldProperty(serializedObject);
                if (fg is LogicGraph)
                {
                    result = serializedProperty.FindPropertyRelative(LogicController.GetRootGraphPropertyPath());
                }
                else
                {
                    var subgraphsProperty = serializedProperty.FindPropertyRelative(LogicController.GetGraphsPropertyPath());
                    var serializeReferencesProperty =
                        subgraphsProperty.FindPropertyRelative(Internal.IdentifiedList<long, Internal.NodeGraphData>
                            .Label());
                    for (int i = 0; i < serializeReferencesProperty.arraySize; i++)
                    {
                        var itemProperty = serializeReferencesProperty.GetArrayElementAtIndex(i);
                        var graphId = ManagedReferenceEditor<NameEditor>.GetId(itemProperty);
                        if (fg.graphData.Id == graphId)
                        {
                            result = itemProperty;
                            break;
                        }
                    }
                }
            }
            else if (target is LogicToolkit.FunctionGraphAssetBase)
            {
                result = LogicEditorWindow.FindTargetAltProperty(serializedObject);
            }

            if (result != null)
            {
                return ManagedReferenceEditor<NameEditor>.FindReferenceProperty(result);
            }

            return null;
        }

        /// <summary>
        /// _variable is disposed before the scope that owns its serialized object. Passing null to
        /// OnVariableChanged also removes the controller subscription and clears the stored type.
        /// </summary>
        private void RemoveAllPopoverField()
        {
            foreach (var f in _popoverFields)
            {
                f.RemoveFromHierarchy();
            }

            _popoverFields.Clear();
            if (_variable != null)
            {
                _variable.Dispose();
                _variable = null;
                OnVariableChanged(_variable);
            }

            if (_findReference != null)
            {
                _findReference.Dispose();
                _findReference = null;
            }

            if (_lastParentFetchInstanceId != 0)
            {
                EditorCallbackScheduler.Unschedule(_lastParentFetchInstanceId, OnObjectChanged);
                _lastParentFetchInstanceId = 0;
            }
        }

        /// <summary>
        /// Scheduled for a foreign owning object, and ignored once detached.
        /// </summary>
        private void OnObjectChanged()
        {
            if (!_isConnectedToWindow)
                return;

            ConnectToWindow(false);
            UpdateName();
        }

        /// <summary>
        /// Clearing the flag first makes any pending scheduled or play-mode callbacks no-ops.
        /// </summary>
        private void OnDetachFromWindow(DetachFromPanelEvent evt)
        {
            _isConnectedToWindow = false;
            RemoveAllPopoverField();
            EditorApplication.playModeStateChanged -= OnPlayModeStateChanged;
            if (_controllerProperty != null)
            {
                SerializedPropertyEvents.Unsubscribe(_controllerEventTracker,
                    SerializedPropertyEventType.Changed, OnChangedVariableType);
            }
        }

        public void AddValueTypeChangedHandler(Action<Type> callback)
        {
            _onChanged += callback;
        }

        public void RemoveValueTypeChangedHandler(Action<Type> callback)
        {
            _onChanged -= callback;
        }

        public string GetLabel() => _displayName;

        /// <summary>
        /// Only writes the text when the value differs, so repeated UpdateName calls leave the
        /// label untouched.
        /// </summary>
        public void SetLabel(string newValue)
        {
            if (_displayName != newValue)
            {
                _displayName = newValue;
                _name.text = newValue;
            }
        }

        /// <summary>
        /// Starts from a cleared icon and sets the label and icon for the current resolution state.
        /// Only a resolved variable with a valid reference sets _isShowIcon, which enables clicks.
        /// </summary>
        private void UpdateName()
        {
            ClearIcon();
            if (_variable != null)
            {
                using (StringBuilderPool.Get(out var builder))
                using (Internal.StackPool<string>.RentPooled(out var items))
                {
                    var variableSource = _state.VariableSource;
                    switch (variableSource)
                    {
                        case VariableSource.Blackboard:
                        {
                            // A blackboard entry whose managed reference is null keeps its stored
                            // name with a localized suffix and gets the warning icon; _isShowIcon
                            // stays false.
                            string variableName = VariableDrawer.GetName(_variable);
                            var variable = ManagedReferenceEditor<VariableDrawer>.GetReference(_variable);
                            if (variable == null)
                            {
                                variableName = string.Concat(variableName, StringTable.GetString199(),
                                    L10n.Tr(StringTable.GetString122()), StringTable.GetString200());
                                _icon.style.display = DisplayStyle.Flex;
                                _icon.image = MemberIcons.WarningIcon;
                            }
                            else
                            {
                                var source = _state.BlackboardSource;
                                _icon.style.display = DisplayStyle.Flex;
                                _icon.image = EnumIconCache<BlackboardSource>.GetIcon(source);
                                // DataLink and External tooltips are computed when shown. Other
                                // sources get a static nicified name, for example Local becomes
                                // "Local".
                                if (source is BlackboardSource.DataLink or BlackboardSource.External)
                                {
                                    _icon.RegisterCallback<TooltipEvent>(OnTooltip);
                                }
                                else
                                {
                                    _icon.tooltip = L10n.Tr(ObjectNames.NicifyVariableName(source.ToString()));
                                }

                                _isShowIcon = true;
                            }

                            SetLabel(variableName);
                            break;
                        }
                        // The label for a parameter is the string value read from the parameter's
                        // port drawer.
                        case VariableSource.FunctionParameter:
                        {
                            var on = PooledPropertyEditor<TypedPortDrawer>.Get(_variable);
                            var variable = on.GetStringValue();
                            _icon.style.display = DisplayStyle.Flex;
                            _icon.image = MemberIcons.ParameterIcon;
                            _icon.tooltip = L10n.Tr(ObjectNames.NicifyVariableName(variableSource.ToString()));
                            _isShowIcon = true;

                            SetLabel(variable);
                            break;
                        }
                    }
                }
            }
            else
            {
                // With no resolution, a blackboard id of -2 or an empty UniqueId shows the
                // null-member icon and one message. Any other unresolved reference shows the
                // warning icon and a different message.
                bool error = false;
                switch (_state.VariableSource)
                {
                    case VariableSource.Blackboard:
                        error = _state.Id == -2L;
                        break;
                    case VariableSource.FunctionParameter:
                        error = _state.UniqueId == UniqueId.Empty;
                        break;
                }

                if (error)
                {
                    _icon.style.display = DisplayStyle.Flex;
                    _icon.image = MemberIcons.NullMemberIcon;
                    SetLabel(L10n.Tr(StringTable.GetString13()));
                }
                else
                {
                    _icon.style.display = DisplayStyle.Flex;
                    _icon.image = MemberIcons.WarningIcon;
                    SetLabel(L10n.Tr(StringTable.GetString253()));
                }
            }
        }

        /// <summary>
        /// Runs when the watched entry is deleted. It tears down the resolution and shows the
        /// unresolved label without searching again.
        /// </summary>
        private void OnInspectorUpdate()
        {
            RemoveAllPopoverField();
            UpdateName();
        }

        /// <summary>
        /// Acts only on an unmodified single left click on a resolved reference. External sources
        /// ping the referenced object, other blackboard sources select the item in the editor
        /// window, and a function parameter finds the start node editor for the controller property
        /// and calls RemoveElementFor with the reference's UniqueId.
        /// </summary>
        private void OnMouseDownButton(MouseDownEvent evt)
        {
            if (evt.button != 0 || !_isShowIcon)
                return;

            if (evt.clickCount == 1)
            {
                bool isModifier = evt.shiftKey || evt.ctrlKey;
                if (!isModifier)
                {
                    if (_state.VariableSource is VariableSource.Blackboard)
                    {
                        if (_state.BlackboardSource is BlackboardSource.External)
                        {
                            EditorGUIUtility.PingObject(_state.ReferencedObject);
                        }
                        else
                        {
                            var window = _window.GetGraphEditor().GetEditorWindow();
                            window.SelectBlackboardItem(_state);
                        }
                    }
                    else if (_state.VariableSource is VariableSource.FunctionParameter)
                    {
                        if (_window.GetGraphEditor().TryGetNodeEditorFromProperty(_controllerProperty, out NodeEditor fieldEditor))
                        {
                            if (fieldEditor is FunctionStartNodeEditor functionStartNodeEditor)
                            {
                                functionStartNodeEditor.RemoveElementFor(_state.UniqueId);
                            }
                        }
                    }

                    evt.StopImmediatePropagation();
                }
            }
        }

        /// <summary>
        /// The order matters: Update reloads the data before Set writes the dropped reference,
        /// Apply commits it, and only then does ConnectToWindow(true) resolve it.
        /// UpdateVariableType(true) finally notifies handlers if the value type changed.
        /// </summary>
        private void OnDropObject(DragPerformEvent evt, DragPayload args)
        {
            _state.property.serializedObject.Update();
            _state.Set(args.GetVariableSource(), args.GetBlackboardSource(), args.GetId(), args.GetTimestamp(), null);
            Refresh(true);
            _state.property.serializedObject.ApplyModifiedProperties();
            ConnectToWindow(true);
            UpdateName();
            UpdateVariableType(true);
        }

        /// <summary>
        /// Runs after outside edits to the reference property. It follows the same sequence as a
        /// drop, but writes nothing and does not notify type handlers.
        /// </summary>
        private void OnChangedProperty(SerializedProperty obj)
        {
            Refresh(false);
            ConnectToWindow(true);
            UpdateName();
            UpdateVariableType(false);
        }

        /// <summary>
        /// Child element that lives only as long as one resolution. It binds to the entry's name
        /// (blackboard) or port value (parameter) and re-resolves when that changes. While
        /// attached, it also watches for the property's deletion.
        /// </summary>
        private class PropertyValueWatcher : VisualElement
        {
            private readonly VariableField _variableReferenceField;
            private readonly SerializedPropertyKey _inspectorFetch;

            public PropertyValueWatcher(VariableField variableReferenceField, VariableSource source, SerializedProperty property)
            {
                // The key is captured even for a null property, because attach and detach always
                // subscribe and unsubscribe with it.
                _inspectorFetch = new SerializedPropertyKey(property);
                _variableReferenceField = variableReferenceField;
                if (property != null)
                {
                    SerializedProperty observer = null;
                    switch (source)
                    {
                        case VariableSource.Blackboard:
                            observer = VariableDrawer.FindNameProperty(property);
                            break;
                        case VariableSource.FunctionParameter:
                            observer = ReferenceFieldBase<TypedPortDrawer>.FindSerializedProperty(property);
                            break;
                    }

                    if (observer != null)
                    {
                        var namePropertyManipulator =
                            new SerializedPropertyBinding<string>(observer, _ =>
                            {
                                variableReferenceField.ConnectToWindow(false);
                                variableReferenceField.UpdateName();
                            });
                        this.AddManipulator(namePropertyManipulator);
                    }
                }

                RegisterCallback<AttachToPanelEvent>(OnAttachToPanel);

                RegisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
            }

            private void OnAttachToPanel(AttachToPanelEvent evt)
            {
                SerializedPropertyEvents.Subscribe(_inspectorFetch, SerializedPropertyEventType.Deleted,
                    _variableReferenceField.OnInspectorUpdate);
            }

            private void OnDetachFromPanel(DetachFromPanelEvent evt)
            {
                SerializedPropertyEvents.Unsubscribe(_inspectorFetch, SerializedPropertyEventType.Deleted,
                    _variableReferenceField.OnInspectorUpdate);
            }
        }

        /// <summary>
        /// Stores the new type, then re-checks it against the declared type.
        /// </summary>
        private void OnVariableTypeChanged(Type type)
        {
            _variableType = type;
            OriginTypeChanged();
        }

        /// <summary>
        /// Shows the error only when both types are known and the declared type is not assignable
        /// from the variable type. For example, declared object with variable int shows nothing,
        /// declared int with variable object shows the error, and a null on either side removes the
        /// box. The box is created once and reused.
        /// </summary>
        private void OriginTypeChanged()
        {
            if (_originType != null && _variableType != null && !_originType.IsAssignableFrom(_variableType))
            {
                if (_typeMismatchHelpBox == null)
                {
                    _typeMismatchHelpBox = new HelpBox();
                    _typeMismatchHelpBox.AddToClassList(StringTable.GetString254());
                }

                _typeMismatchHelpBox.text = string.Format(L10n.Tr(StringTable.GetString255()),
                    TypeDisplayUtility.GetTypeName(_variableType, true),
                    TypeDisplayUtility.GetTypeName(_originType, true));
                _typeMismatchHelpBox.messageType = HelpBoxMessageType.Error;
                Add(_typeMismatchHelpBox);
            }
            else
            {
                if (_typeMismatchHelpBox != null)
                {
                    _typeMismatchHelpBox.RemoveFromHierarchy();
                }
            }
        }

        #region Variable Type

        /// <summary>
        /// Returns null when nothing is resolved. Blackboard entries report the type of their
        /// managed value, and parameters report their connector type through a pooled editor that
        /// is disposed at the end of its scope.
        /// </summary>
        private Type GetVariableType()
        {
            Type type = null;
            switch (_state.VariableSource)
            {
                case VariableSource.Blackboard:
                    if (_variable != null)
                    {
                        var iv = ManagedReferenceEditor<VariableDrawer>.GetReference(_variable) as IVariable;
                        // A null reference gives null through the conditional access, so a missing
                        // value leaves the type unknown.
                        type = ((IValueBase)iv)?.GetValueType();
                    }

                    break;
                case VariableSource.FunctionParameter:
                    if (_controllerProperty != null)
                    {
                        using var @ref = PooledPropertyEditor<TypedPortDrawer>.Get(_controllerProperty);
                        var connector = @ref.TypedConnector();
                        type = connector.TypeValue();
                    }

                    break;
            }

            return type;
        }

        /// <summary>
        /// Only an actual change re-checks the mismatch box and, when asked, notifies handlers. For
        /// example, a drop that swaps an int variable for a float one raises the float type, while
        /// a drop of another int variable raises nothing.
        /// </summary>
        private void UpdateVariableType(bool notifyValueChanged)
        {
            var fieldType = GetVariableType();
            if (_variableType != fieldType)
            {
                OnVariableTypeChanged(fieldType);
                if (notifyValueChanged)
                {
                    _onChanged?.Invoke(fieldType);
                }
            }
        }

        /// <summary>
        /// Changed events on the controller property notify handlers, since the parameter's type
        /// may have been edited.
        /// </summary>
        private void OnChangedVariableType()
        {
            UpdateVariableType(true);
        }

        #endregion
    }
}
