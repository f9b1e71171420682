/*
 * Binds a serialized property to a graph port: the field draws the property and owns a separate
 * port body element that sits in the node's overlay, or inline for reroute ports. Attaching to a
 * panel builds a PortConnector from the property and registers the field with its GraphView and
 * NodeElement. It also subscribes to an enclosing list view, so that removing the row disconnects
 * the port's wires, and then places the body. Detaching undoes each of these steps. Geometry
 * changes on the field and on its ancestors up to the node reposition the body and run the
 * registered layout callbacks. Managed-reference properties are polled on every editor update, so
 * a replaced reference rebuilds the connector.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Controls;
using Localization;
using LogicToolkit.UnityEditorBridge.UIElements;
using Metadata;
using Reflection;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;

namespace LogicToolkit.Editors
{
    public class PortField : BaseFieldExt<PortBase>, IPortFieldHost, IDisconnectable
    {
        public static readonly string UssClassName = StringTable.GetString604();
        public static readonly string LabelUssClassName = $"{UssClassName}{StringTable.GetString56()}";
        public static readonly string LabelExpandUssClassName = $"{LabelUssClassName}{StringTable.GetString605()}";

        /// <summary>
        /// Port body shown at the node edge. For input and output ports it is parented into the
        /// node overlay, outside this field's subtree, so it has to be removed explicitly.
        /// </summary>
        private readonly PortElement _visualInputBody;
        private readonly SerializedProperty _serializedProperty;
        /// <summary>
        /// Fixed at construction from the property type; decides whether the field polls for a
        /// replaced managed reference.
        /// </summary>
        private readonly bool _isManagedReference;
        /// <summary>
        /// Last managed reference seen. SyncProperty compares by reference, so only assigning a
        /// different object triggers a rebuild; mutating the current object does not.
        /// </summary>
        private object _cachedManagedReference;
        /// <summary>
        /// Elements that got OnGeometryChanged in SyncVisualInputBody, kept so those same callbacks
        /// can be unregistered later.
        /// </summary>
        private List<VisualElement> _cachedParents = new List<VisualElement>();
        /// <summary>
        /// Class names added to both this field and the body from the connector's field type;
        /// SyncBinders removes exactly these.
        /// </summary>
        private List<string> _cachedClassNames = new List<string>();
        /// <summary>
        /// One manipulator per property enumerated by the connector; each reports changes to
        /// OnAttachmentChanged.
        /// </summary>
        private List<PanelAttachManipulator> _valueBinders = new List<PanelAttachManipulator>();
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private GraphView _nodeEditorGraphView;
        private NodeElement _nodeView;
        private PortConnector _portConnector;
        /// <summary>
        /// Nearest ancestor list view, if any; it is set on attach and cleared by
        /// UnregisterListView.
        /// </summary>
        private BaseListView _supperListView;
        private ElementListBase _supperListViewItemsSource;
        /// <summary>
        /// True between attach and detach; SyncProperty does nothing while it is false.
        /// </summary>
        private bool _hasTransform;
        /// <summary>
        /// Layout-ready flag read through IsLayoutReady. The first geometry change after attach
        /// sets it, and detach clears it.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private bool _regsitered;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Action<bool> _connectionChanged;
        /// <summary>
        /// Callbacks run after each geometry change, in insertion order, once the displayed element
        /// has a parent.
        /// </summary>
        private List<Action> _transformChanged = new List<Action>();

        public SerializedProperty Property => _serializedProperty;

        /// <summary>
        /// Returns the body while it is displayed and the field itself otherwise, so callers get
        /// whichever element currently shows the port.
        /// </summary>
        internal VisualElement GetDisplayElement() => _visualInputBody.resolvedStyle.display == DisplayStyle.None ? this : _visualInputBody;

        PortField IPortFieldHost.Port => this;

        internal GraphView GetGraphView() => _nodeEditorGraphView;

        private void SetGraphView(GraphView value) => _nodeEditorGraphView = value;

        internal NodeElement GetNodeView() => _nodeView;

        public NodeEditor NodeEditor => _nodeView?.GetEditor();
        public PortConnector PortConnector => _portConnector;

        public PortField(SerializedProperty property) : this(property, null)
        {
        }

        /// <summary>
        /// Only captures state and registers callbacks here; the connector, registrations and body
        /// placement are built on attach.
        /// </summary>
        public PortField(SerializedProperty property, string label) : base(label)
        {
            pickingMode = PickingMode.Ignore;
            AddToClassList(UssClassName);
            labelElement.AddToClassList(LabelUssClassName);
            labelElement.AddToClassList(LabelExpandUssClassName);
            _visualInputBody = new PortElement(this);

            RegisterCallback<AttachToPanelEvent>(OnAttachToPanel);
            RegisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
            // This body callback is registered once and never enters _cachedParents, so it
            // survives UnregisterCacheParentTransformChange.
            _visualInputBody.RegisterCallback<GeometryChangedEvent>(OnGeometryChanged);
            _serializedProperty = property;
            _isManagedReference = _serializedProperty.propertyType == SerializedPropertyType.ManagedReference;
            if (_isManagedReference)
            {
                // Caching the current reference now means the first poll after attach sees no
                // change and does not rebuild what OnAttachToPanel just built.
                _cachedManagedReference = _serializedProperty.managedReferenceValue;
            }

            SetAligned(false);
        }

        /// <summary>
        /// True when the realized row at index i contains this field at any depth. A row with no
        /// root element counts as not containing it.
        /// </summary>
        private bool ContainsThisField(int i)
        {
            VisualElement itemContainer = _supperListView.GetRootElementForIndex(i);
            if (itemContainer == null)
                return false;
            foreach (PortField portField in itemContainer.Query<PortField>().Build())
            {
                if (portField == this)
                    return true;
            }

            return false;
        }
        
        /// <summary>
        /// False when no list view was found; otherwise true if any of the given indices holds this
        /// field.
        /// </summary>
        private bool ContainsThisField(IEnumerable<int> ids)
        {
            if (_supperListView == null)
                return false;
            foreach (int id in ids)
            {
                if(ContainsThisField(id))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Handler for the list view's itemsRemoved; disconnects this port's wires when one of the
        /// removed rows holds this field.
        /// </summary>
        private void OnItemsRemoved(IEnumerable<int> ids)
        {
            bool found = ContainsThisField(ids);
            if (found)
            {
                Disconnect();
            }
        }
        
        /// <summary>
        /// Finds the nearest ancestor list view and subscribes to it. The index-removal handler is
        /// added only when the items source is an ElementListBase.
        /// </summary>
        private void GetSupperListViewItemsSource()
        {
            _supperListView = GetFirstAncestorOfType<BaseListView>();
            if (_supperListView != null)
            {
                _supperListViewItemsSource = _supperListView.itemsSource as ElementListBase;
                if(_supperListViewItemsSource != null)
                {
                    _supperListViewItemsSource.AddIndexRemovedHandler(OnItemRemoved);
                }
                _supperListView.itemsSourceChanged += OnItemsSourceChanged;
                _supperListView.itemsRemoved += OnItemsRemoved;
            }
        }
        
        /// <summary>
        /// Moves the index-removal handler from the old items source to the new one, so the handler
        /// never stays on a source the list no longer uses.
        /// </summary>
        private void OnItemsSourceChanged()
        {
            if (_supperListViewItemsSource != null)
            {
                _supperListViewItemsSource.RemoveIndexRemovedHandler(OnItemRemoved);
                _supperListViewItemsSource = null;
            }
            if (_supperListView != null)
            {
                _supperListViewItemsSource = _supperListView.itemsSource as ElementListBase;
                if (_supperListViewItemsSource != null)
                {
                    _supperListViewItemsSource.AddIndexRemovedHandler(OnItemRemoved);
                }
            }
        }
        
        /// <summary>
        /// Removal path of ElementListBase, reported one index at a time; both this and
        /// OnItemsRemoved lead to Disconnect.
        /// </summary>
        private void OnItemRemoved(int id)
        {
            if (_supperListView == null)
                return ;
            if (ContainsThisField(id))
            {
                Disconnect();
            }
        }

        /// <summary>
        /// Undoes GetSupperListViewItemsSource. It is called first on attach, so repeated attaches
        /// never subscribe twice.
        /// </summary>
        private void UnregisterListView()
        {
            if (_supperListViewItemsSource != null)
            {
                _supperListViewItemsSource.RemoveIndexRemovedHandler(OnItemRemoved);
                _supperListViewItemsSource = null;
            }
            if (_supperListView != null)
            {
                _supperListView.itemsSourceChanged -= OnItemsSourceChanged;
                _supperListView.itemsRemoved -= OnItemsRemoved;
                _supperListView = null;
            }
        }

        /// <summary>
        /// Runs on every editor update for managed-reference fields while attached. When the
        /// property now holds a different object, it rebuilds the connector, reannounces the port
        /// to the graph view, re-places the body and refreshes the connected state.
        /// </summary>
        private void SyncProperty()
        {
            if(_isManagedReference && _hasTransform)
            {
                object managedReferenceValue = _serializedProperty.managedReferenceValue;
                if(_cachedManagedReference != managedReferenceValue)
                {
                    _cachedManagedReference = managedReferenceValue;
                    // Releases the old connector and its classes first, because SyncPortConnector
                    // only adds and would otherwise stack binders and class names.
                    SyncBinders();
                    SyncPortConnector();
                    if (GetGraphView() != null && _portConnector != null)
                    {
                        // The graph view is told about the new port only when a connector could be
                        // built.
                        GetGraphView().NotifyPortAdded(this);
                    }

                    SyncVisualInputBody();
                    SyncEnabledClass();
                }
            }
        }
        
        /// <summary>
        /// Order matters here. The old connector is released before a new one is built, ancestors
        /// are looked up before SwitchPortFieldType registers with them, and the body is placed
        /// last, once the connector's port type is known.
        /// </summary>
        private void OnAttachToPanel(AttachToPanelEvent _)
        {
            _hasTransform = true;
            if (_isManagedReference)
            {
                // Removing before adding keeps exactly one SyncProperty subscription even if
                // attach fires again without a detach.
                EditorApplication.update -= SyncProperty;
                EditorApplication.update += SyncProperty;
            }
            SyncBinders();
            SyncPortConnector();
            SetGraphView(GetFirstAncestorOfType<GraphView>());
            _nodeView = GetFirstAncestorOfType<NodeElement>();
            
            UnregisterListView();
            GetSupperListViewItemsSource();
            
            SwitchPortFieldType();
            UnregisterCacheParentTransformChange();
            SyncVisualInputBody();
            SyncEnabledClass();
        }

        /// <summary>
        /// Places the body by port type: reroute bodies go inline into VisualInput, other types go
        /// absolutely positioned into the node overlay, and without a connector the body is
        /// removed. It then hooks OnGeometryChanged on this field and on each ancestor up to and
        /// including the node view, so moving any of them repositions the body.
        /// </summary>
        private void SyncVisualInputBody()
        {
            // Clears earlier hooks first, so repeated calls never register the callback twice on
            // the same element.
            UnregisterCacheParentTransformChange();
            if (_nodeView == null)
                return;
            
            if (_portConnector != null)
            {
                if (_portConnector.PortType == PortType.Reroute)
                {
                    VisualInput.Add(_visualInputBody);
                }
                else
                {
                    _visualInputBody.style.position = Position.Absolute;
                    _nodeView.Overlay.Add(_visualInputBody);
                }
            }
            else
            {
                _visualInputBody.RemoveFromHierarchy();
            }
            // The walk stops at the node view, which was found among this field's ancestors on
            // attach.
            for (VisualElement element = this; element != null; element = element.hierarchy.parent)
            {
                element.RegisterCallback<GeometryChangedEvent>(OnGeometryChanged);
                _cachedParents.Add(element);
                if (element == _nodeView)
                    break;
            }
        }

        /// <summary>
        /// Registers this field with the graph view and the node element; either may be absent when
        /// the field is outside a graph.
        /// </summary>
        private void SwitchPortFieldType()
        {
            if (GetGraphView() != null)
            {
                GetGraphView().AddPortField(this);
            }

            if (_nodeView != null)
            {
                _nodeView.AddPort(this);
            }
        }

        /// <summary>
        /// Mirror of SwitchPortFieldType, called on detach.
        /// </summary>
        private void SwitchNoneType()
        {
            if (GetGraphView() != null)
            {
                GetGraphView().RemovePortField(this);
            }

            if (_nodeView != null)
            {
                _nodeView.RemovePort(this);
            }
        }

        private void UnregisterCacheParentTransformChange()
        {
            foreach (VisualElement element in _cachedParents)
            {
                element.UnregisterCallback<GeometryChangedEvent>(OnGeometryChanged);
            }
            _cachedParents.Clear();
        }

        /// <summary>
        /// Tears down what attach built. The body is removed explicitly because, when it sits in
        /// the overlay, it is not a child of this field and would otherwise stay on the node.
        /// </summary>
        private void OnDetachFromPanel(DetachFromPanelEvent _)
        {
            _hasTransform = false;
            SetLayoutReady(false);
            UnregisterListView();
            
            SwitchNoneType();
            UnregisterCacheParentTransformChange();
            
            _visualInputBody.RemoveFromHierarchy();
            // Releases the connector and strips the added classes, so no connector exists while
            // the field is detached.
            SyncBinders();
            
            if (_isManagedReference)
            {
                EditorApplication.update -= SyncProperty;
            }
        }

        internal bool IsLayoutReady()
        {
            return _regsitered;
        }
        
        private void SetLayoutReady(bool registered)
        {
            _regsitered = registered;
        }

        /// <summary>
        /// Shared by the body and every cached ancestor. It hides the body when the field is not
        /// visible within the node and converts this field's content rect into node coordinates. It
        /// then pins the body to the node's edge: input bodies at right 0, output bodies at a left
        /// equal to the node width, both at the field's top. For example, a field whose content
        /// starts 52 px below the node's top gets top = 52. Reroute bodies keep their inline
        /// layout.
        /// </summary>
        private void OnGeometryChanged(GeometryChangedEvent _)
        {
            SetLayoutReady(true);
            bool visible = SearchUtility.IsVisibleInHierarchy(this, _nodeView);
            _visualInputBody.style.display = visible ? DisplayStyle.Flex : DisplayStyle.None;
            Rect rect = this.ChangeCoordinatesTo(_nodeView, contentRect);
            if (_portConnector != null)
            {
                switch (_portConnector.PortType)
                {
                    case PortType.Input:
                        _visualInputBody.style.right = 0.0f;
                        _visualInputBody.style.left = StyleKeyword.Null;
                        _visualInputBody.style.top = rect.y;
                        break;
                    case PortType.Output:
                        _visualInputBody.style.right = StyleKeyword.Null;
                        _visualInputBody.style.left = _nodeView.layout.width;
                        _visualInputBody.style.top = rect.y;
                        break;
                }
            }

            // Layout callbacks are skipped while the displayed element is not in a hierarchy.
            if (GetDisplayElement().parent == null)
            {
                return;
            }
            // Callbacks run in registration order; null entries are skipped.
            for (int i = 0; i < _transformChanged.Count; i++)
            {
                _transformChanged[i]?.Invoke();
            }
        }
        
        /// <summary>
        /// Duplicates are kept, and RemoveLayoutCallback removes only the first matching
        /// occurrence.
        /// </summary>
        internal void AddLayoutCallback(Action callback)
        {
            _transformChanged.Add(callback);
        }
        
        internal void RemoveLayoutCallback(Action callback)
        {
            _transformChanged.Remove(callback);
        }

        /// <summary>
        /// Builds the connector from the property. Any exception leaves no connector, so no
        /// binders, color, tooltip or port classes are applied, and SyncVisualInputBody later
        /// removes the body.
        /// </summary>
        private void SyncPortConnector()
        {
            try
            {
                _portConnector = LogicToolkit.Editors.PortConnector.CreateFromProperty(_serializedProperty);
            }
            catch
            {
                _portConnector = null;
            }

             if(_portConnector != null)
            {
                // Connection changes reported by the connector re-run SyncEnabledClass;
                // SyncBinders removes this handler before the connector is released.
                _portConnector.AddChangeHandler(SyncEnabledClass);
                var attachmentSerializedProperties = _portConnector.EnumerateProperties();
                foreach (SerializedProperty serializedProperty in attachmentSerializedProperties)
                {
                    PanelAttachManipulator valueBinder = new PanelAttachManipulator(serializedProperty, OnAttachmentChanged);
                    _valueBinders.Add(valueBinder);
                    this.AddManipulator(valueBinder);
                }
                var color = _portConnector.PortColor;
                
                _visualInputBody.Highlight.style.unityBackgroundImageTintColor = color;
                _visualInputBody.tooltip = _portConnector.Tooltip;
                var portType = _portConnector.PortType;
                // Exactly one class of each trio of port-type classes is enabled, on the field and
                // on the body alike.
                EnableInClassList(StringTable.GetString597(), portType == PortType.Input);
                EnableInClassList(StringTable.GetString598(), portType == PortType.Output);
                EnableInClassList(StringTable.GetString599(), portType == PortType.Reroute);
                    
                _visualInputBody.EnableInClassList(StringTable.GetString600(), portType == PortType.Input);
                _visualInputBody.EnableInClassList(StringTable.GetString601(), portType == PortType.Output);
                _visualInputBody.EnableInClassList(StringTable.GetString602(), portType == PortType.Reroute);

                var type = _portConnector.FieldType;
                // Type-derived classes are recorded in _cachedClassNames so the next SyncBinders
                // can remove them; empty names are skipped.
                string typeClassName = SearchUtility.GetNonGenericName(type);
                if (!string.IsNullOrEmpty(typeClassName))
                {
                    _cachedClassNames.Add(typeClassName);
                    AddToClassList(typeClassName);
                    _visualInputBody.AddToClassList(typeClassName);
                }

                foreach (Internal.UssClassAttribute classNameAttribute in Core.AttributeCache.EnumerateAttributes<Internal.UssClassAttribute>(type))
                {
                    if (string.IsNullOrEmpty(classNameAttribute.UssClassName) == false)
                    {
                        _cachedClassNames.Add(classNameAttribute.UssClassName);
                        AddToClassList(classNameAttribute.UssClassName);
                        _visualInputBody.AddToClassList(classNameAttribute.UssClassName);
                    }
                }

                if (_portConnector is IDataPortConnector dataPortConnector)
                {
                    // Data ports whose data type implements IList<> get one more class.
                    if (TypeUtility.IsImplementedTo(typeof(IList<>), dataPortConnector.DataType))
                    {
                        string uss = StringTable.GetString603();
                        _cachedClassNames.Add(uss);
                        AddToClassList(uss);
                        _visualInputBody.AddToClassList(uss);
                    }
                }
            }
        }

        /// <summary>
        /// Detaches every binder from this field and forgets them.
        /// </summary>
        void UnbindValueBinder()
        {
            foreach (PanelAttachManipulator valueBinder in _valueBinders)
            {
                valueBinder.ClearTarget();
            }
            _valueBinders.Clear();
        }

        /// <summary>
        /// Release step paired with SyncPortConnector. It clears the binders, removes the change
        /// handler, hands the connector to PortConnector.ReleaseConnector, and removes every
        /// recorded class from both elements.
        /// </summary>
        private void SyncBinders()
        {
            UnbindValueBinder();
            if (_portConnector != null)
            {
                _portConnector.RemoveChangeHandler(SyncEnabledClass);
                LogicToolkit.Editors.PortConnector.ReleaseConnector(_portConnector);
                _portConnector = null;
            }
            
            foreach (string className in _cachedClassNames)
            {
                RemoveFromClassList(className);
                _visualInputBody.RemoveFromClassList(className);
            }
            _cachedClassNames.Clear();
        }

        /// <summary>
        /// Reapplies color and tooltip from the current connector, which must exist, then refreshes
        /// the connected state.
        /// </summary>
        internal void RefreshAppearance()
        {
            var color = _portConnector.PortColor;
            _visualInputBody.Highlight.style.unityBackgroundImageTintColor = color;
            _visualInputBody.tooltip = _portConnector.Tooltip;
            SyncEnabledClass();
        }

        /// <summary>
        /// A port counts as connected when its connector reports connectable wires for its own
        /// ConnectorPortType; with no connector it is unconnected. The result is written to both
        /// elements' checked state and sent to ConnectionChanged listeners on every call, even when
        /// it has not changed.
        /// </summary>
        private void SyncEnabledClass()
        {
            var connected = false;
            if (_portConnector != null)
            {
                var portType = _portConnector.ConnectorPortType;
                connected = _portConnector.HasConnectableWires(portType);
            }
            VisualElementBridge.SetChecked(this, connected);
            VisualElementBridge.SetChecked(_visualInputBody, connected);
            _connectionChanged?.Invoke(connected);
        }

        public event Action<bool> ConnectionChanged
        {
            add => _connectionChanged += value;
            remove => _connectionChanged -= value;
        }

        /// <summary>
        /// Asks the graph editor to remove this port's wires; with no connector it does nothing.
        /// </summary>
        public void Disconnect()
        {
            if(_portConnector != null)
                GetGraphView().GetGraphEditor().Disconnect(_portConnector);
        }

        private void OnAttachmentChanged(SerializedProperty _)
        {
            SyncEnabledClass();
        }
    }
}
