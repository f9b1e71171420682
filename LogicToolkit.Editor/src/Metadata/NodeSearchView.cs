/*
 * Shows the graph's nodes as a searchable, multi-select list and keeps its selection in step with
 * the graph view. Callers fill the master list with AddNode, RemoveNode and ClearNodes. Only
 * SortNodes and search edits run RefreshList, which copies the matching nodes into the list the
 * ListView displays. Graph selection changes call UpdateSelection and list selection changes call
 * OnNodeSelectionChanged. Each one detaches the other direction's handler while it works, so the
 * two do not echo each other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Blackboard.Data;
using Connectors;
using Controls;
using Localization;
using LogicToolkit.Editors;
using PropertyDrawers;
using Reflection;
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.UIElements;

namespace Metadata
{
  internal partial class NodeSearchView : VisualElement
  {
    private ToolbarSearchField _searchField;
    private ListView _nodeList;
    private GraphEditor _graphEditor;

    public ListView NodeList => _nodeList;

    /// <summary>
    /// Raised after a refresh with non-empty search text. It passes the filtered list itself, which
    /// the next refresh clears and refills.
    /// </summary>
    public event Action<IEnumerable<NodeEditor>> FilterChanged;
    public event Action SearchCleared;

    public NodeSearchView(GraphEditor graphEditor)
    {
      _graphEditor = graphEditor;

      style.flexGrow = 1f;

      Toolbar toolbar = new Toolbar();
      Add(toolbar);

      _searchField = new ToolbarSearchField();
      _searchField.AddToClassList(StringTable.GetString7());
      _searchField.RegisterValueChangedCallback(OnSearchChanged);
      toolbar.Add(_searchField);

      // _filteredNodes is a field initializer, so it already exists here. The ListView keeps this
      // same list as itemsSource, so every selected index used below indexes _filteredNodes.
      _nodeList = new ListView(_filteredNodes, -1, MakeItem, BindItem) {
        unbindItem = UnbindItem,
      };
      _nodeList.selectionType = SelectionType.Multiple;
      _nodeList.style.flexGrow = 1f;
      _nodeList.selectionChanged += OnNodeSelectionChanged;
      // The context menu is attached to the content viewport of the list's scroll view, which is
      // found by Unity's list scroll view class name.
      ScrollView scrollView = _nodeList.Q<ScrollView>(className: BaseVerticalCollectionView.listScrollViewUssClassName);
      scrollView.contentViewport.AddManipulator(new NodeSearchContextMenu(this));
      _graphEditor.GetGraphView().AddSelectionChangedHandler(UpdateSelection);
      Add(_nodeList);
    }

    private List<NodeEditor> _nodes = new List<NodeEditor>();
    private List<NodeEditor> _filteredNodes = new List<NodeEditor>();
    /// <summary>
    /// True when the last refresh used non-empty search text; it decides whether SearchCleared
    /// fires on the next refresh.
    /// </summary>
    private bool m_IsSearching = false;

    private void RefreshList()
    {
      // SearchCleared fires before any refresh that follows a search. Typing "ab" after "a" raises
      // SearchCleared and then FilterChanged, while clearing the field raises only SearchCleared.
      if (m_IsSearching) {
        SearchCleared?.Invoke();
        m_IsSearching = false;
      }

      String search = _searchField.value;

      _filteredNodes.Clear();

      if (String.IsNullOrEmpty(search)) {
        _filteredNodes.AddRange(_nodes);
      }
      else {
        m_IsSearching = true;

        // Null entries from the filter are dropped, so BindItem never binds a null editor.
        foreach (NodeEditor nodeEditor in NodeEditorSearch.FilterNodeEditors(search, _nodes)) {
          if (nodeEditor == null) {
            continue;
          }

          _filteredNodes.Add(nodeEditor);
        }

        FilterChanged?.Invoke(_filteredNodes);
      }

      _nodeList.Rebuild();

      // Selection is re-derived from the graph, so the selected indices point into the new
      // filtered list.
      UpdateSelection();
    }

    internal bool HasSelection() { return _nodeList.selectedIndices.Count() > 0; }

    /// <summary>
    /// Returns true as soon as one selected row's node has a non-null managed reference. With
    /// nothing selected it returns false.
    /// </summary>
    internal bool SelectionHasValue()
    {
      foreach (Int32 index in _nodeList.selectedIndices) {
        NodeEditor nodeEditor = _filteredNodes[index];

        if (nodeEditor.GetSerializedNode().ReferenceProperty.managedReferenceValue != null)
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Cut is a copy followed by a delete. SelectInGraph puts the selected ids on the graph
    /// editor's clipboard, then RemoveSelectedNodes deletes those nodes and clears the list
    /// selection.
    /// </summary>
    internal void CutSelection()
    {
      SelectInGraph();
      RemoveSelectedNodes();
    }

    /// <summary>
    /// Collects the ids of the selected rows and copies those nodes to the graph editor's
    /// clipboard; the graph selection itself is not changed here.
    /// </summary>
    internal void SelectInGraph()
    {
      List<Int64> nodeIds = new List<Int64>();

      foreach (Int32 index in _nodeList.selectedIndices) {
        NodeEditor nodeEditor = _filteredNodes[index];
        {
          nodeIds.Add(nodeEditor.Id);
        }
      }

      _graphEditor.CopyNodesToClipboard(nodeIds);
    }

    internal bool CanPaste()
    {
      return _graphEditor.CanPasteNodes();
    }

    internal void PasteAtCenter()
    {
      GraphView graphView = _graphEditor.GetGraphView();
      // The paste point is the graph view's layout center converted to content coordinates, not
      // the click position that the menu action received.
      Vector2 localMousePosition = graphView.LocalToContent(graphView, graphView.layout.center);
      _graphEditor.PasteNodes(localMousePosition);
    }

    internal void RemoveSelectedNodes()
    {
      List<Int64> nodeIds = new List<Int64>();

      foreach (Int32 index in _nodeList.selectedIndices) {
        NodeEditor nodeEditor = _filteredNodes[index];
        {
          nodeIds.Add(nodeEditor.Id);
        }
      }

      _graphEditor.DeleteNodes(nodeIds);
      _nodeList.ClearSelection();
    }

    private void UpdateSelection()
    {
      GraphView graphView = _graphEditor.GetGraphView();

      // The list handler is detached so these AddToSelection calls do not push the selection back
      // into the graph.
      _nodeList.selectionChanged -= OnNodeSelectionChanged;

      _nodeList.ClearSelection();

      foreach (Int64 nodeId in graphView.GetSelectedNodeIds()) {
        if (!graphView.TryGetNodeView(nodeId, out NodeElement nodeView)) {
          continue;
        }
        // Selected graph nodes that the current search hides have no row and are skipped, so the
        // list can show fewer selected items than the graph.
        Int32 index = _filteredNodes.IndexOf(nodeView.GetEditor());
        if (index < 0) {
          continue;
        }

        _nodeList.AddToSelection(index);
      }

      _nodeList.selectionChanged += OnNodeSelectionChanged;
    }

    private void OnNodeSelectionChanged(IEnumerable<object> objects)
    {
      GraphView graphView = _graphEditor.GetGraphView();

      // The graph handler is removed so that clearing and toggling the graph selection does not
      // call UpdateSelection and overwrite the list selection being applied.
      graphView.RemoveSelectionChangedHandler(UpdateSelection);
      graphView.ClearSelectionAndNotify();

      foreach (NodeEditor nodeEditor in objects) {
        if (nodeEditor == null) {
          continue;
        }
        graphView.ToggleNodeSelection(nodeEditor.GetNodeView(), true);
      }

      // Focus goes to the row of the last selected item, when the list returns an element for it.
      object lastObject = objects.LastOrDefault();

      if (lastObject != null) {
        Int32 lastIndex = _nodeList.itemsSource.IndexOf(lastObject);

        if (lastIndex >= 0) {
          VisualElement lastElement = _nodeList.GetRootElementForIndex(lastIndex);
          lastElement?.Focus();
        }
      }

      graphView.FrameSelection();
      graphView.AddSelectionChangedHandler(UpdateSelection);
    }

    private VisualElement MakeItem()
    {
      NodeItemView element = new NodeItemView();

      return element;
    }

    private void BindItem(VisualElement element, Int32 index)
    {
      NodeEditor nodeEditor = _filteredNodes[index];

      NodeItemView nodeElement = (element as NodeItemView);

      nodeElement.Bind(nodeEditor);
    }

    /// <summary>
    /// The ListView calls this before reusing a row, so the subscriptions and classes added in Bind
    /// are removed first.
    /// </summary>
    private void UnbindItem(VisualElement element, Int32 index)
    {
      NodeItemView nodeElement = (element as NodeItemView);
      nodeElement.Unbind();
    }

    /// <summary>
    /// A null editor is ignored. An added node stays out of the shown list until a later refresh.
    /// </summary>
    public void AddNode(NodeEditor nodeEditor)
    {
      if (nodeEditor == null) {
        return;
      }

      _nodes.Add(nodeEditor);
    }

    public void RemoveNode(NodeEditor nodeEditor)
    {
      _nodes.Remove(nodeEditor);
    }

    public void ClearNodes()
    {
      _nodes.Clear();
    }

    /// <summary>
    /// Orders nodes by sortOrder, then by serialized type name, then by display name, comparing
    /// names with culture rules, and then refreshes the list. For two nodes with sortOrder 0 and
    /// the same type, "Alpha" sorts before "Beta".
    /// </summary>
    public void SortNodes()
    {
      _nodes.Sort((left, right) => {
        if (left.sortOrder != right.sortOrder)
          return left.sortOrder.CompareTo(right.sortOrder);
        if (left.NodeProperty.managedReferenceFullTypename != right.NodeProperty.managedReferenceFullTypename)
          return String.Compare(left.NodeProperty.managedReferenceFullTypename, right.NodeProperty.managedReferenceFullTypename, StringComparison.CurrentCulture);
        String leftTitle = left.DisplayName;
        String rightTitle = right.DisplayName;
        return String.Compare(leftTitle, rightTitle, StringComparison.CurrentCulture);
      });

      RefreshList();
    }

    private void OnSearchChanged(ChangeEvent<String> evt)
    {
      RefreshList();
    }

    private partial class NodeItemView : BindableElement
    {
      public static readonly string BaseClass = StringTable.GetString590();
      public static readonly string IconClass = BaseClass + StringTable.GetString574();
      public static readonly string LabelClass = BaseClass + StringTable.GetString575();

      private Image _icon;
      private VisualElement _input;
      /// <summary>
      /// This is the editable title, bound to the node's title field through its binding path, and
      /// it is shown only while Title is null.
      /// </summary>
      private EditableLabel m_ToggleElement;
      private ColorAnimator _colorAnimator;
      private String _title = null;
      private Label _titleLabel;
      private Image _typeIcon;
      private Label _type;
      private NodeEditor _nodeEditor;
      /// <summary>
      /// Holds the bound node's activity source so the same registry subscription can be removed
      /// later. It is non-null only while subscribed.
      /// </summary>
      private Internal.IActivatable _graphNode;

      public Image Icon => _icon;

      /// <summary>
      /// A non-null title swaps the editable label for a fixed Label that shows the text, and null
      /// swaps back. Exactly one of the two sits in _input at any time, starting with the editable
      /// label.
      /// </summary>
      public String Title
      {
        get => _title;
        set {
          if (_title == value) {
            return;
          }

          _title = value;

          if (_title == null) {
            _titleLabel.RemoveFromHierarchy();
            _input.Add(m_ToggleElement);
          }
          else {
            m_ToggleElement.RemoveFromHierarchy();
            _titleLabel.text = _title;
            _input.Add(_titleLabel);
          }
        }
      }

      public NodeItemView()
      {
        _title = null;

        focusable = true;

        AddToClassList(BaseClass);

        this.AddManipulator(new ContextualMenuManipulator(BuildContextualMenu));

        _icon = new Image();
        _icon.AddToClassList(IconClass);
        Add(_icon);

        _input = new VisualElement() {
          style = {
            flexGrow = 1f,
          }
        };
        Add(_input);

        // The binding path resolves against the property bound in Bind, so this label edits that
        // node's title.
        m_ToggleElement = new EditableLabel {
          bindingPath = Internal.NodeRecord.TitleKey(),
        };
        m_ToggleElement.AddToClassList(LabelClass);
        m_ToggleElement.SetFocusSource(this);
        _input.Add(m_ToggleElement);

        _titleLabel = new Label();
        _titleLabel.AddToClassList(LabelClass);

        VisualElement typeElement = new VisualElement() {
          style = {
            flexDirection = FlexDirection.Row,
          },
        };
        typeElement.SetEnabled(false);
        Add(typeElement);

        _typeIcon = new Image() {
          scaleMode = ScaleMode.ScaleToFit,
          style = {
            flexShrink = 0f,
            width = 16,
            height = 16,
          },
        };
        typeElement.Add(_typeIcon);

        _type = new Label() {
          style = {
            flexShrink = 1f,
            textOverflow = TextOverflow.Ellipsis,
            overflow = Overflow.Hidden,
          },
        };
        typeElement.Add(_type);

        // Attaching refreshes the activity subscription and detaching drops it. Mouse enter and
        // leave put a StringTable class on the matching graph node view while the pointer is over
        // this row.
        RegisterCallback<AttachToPanelEvent>(OnAttachToPanelEvent);
        RegisterCallback<DetachFromPanelEvent>(OnDetachFromPanelEvent);
        RegisterCallback<MouseEnterEvent>(OnMouseEnterEvent);
        RegisterCallback<MouseLeaveEvent>(OnMouseLeaveEvent);
        this.AddManipulator(new PlayModeListener(OnPlayModeStateChanged));

        _colorAnimator = new ColorAnimator(this);
        _colorAnimator.AddTarget(new TintColorBinding(_icon));
        _colorAnimator.AddTarget(new TextColorBinding(m_ToggleElement));
      }

      private void OnAttachToPanelEvent(AttachToPanelEvent e)
      {
        UpdateIcons();
      }

      private void OnDetachFromPanelEvent(DetachFromPanelEvent e)
      {
        UnregisterToggle();

        _nodeEditor?.GetNodeView()?.EnableInClassList(StringTable.GetString588(), false);
      }

      private void OnMouseEnterEvent(MouseEnterEvent e)
      {
        _nodeEditor?.GetNodeView()?.EnableInClassList(StringTable.GetString588(), true);
      }

      private void OnMouseLeaveEvent(MouseLeaveEvent e)
      {
        _nodeEditor?.GetNodeView()?.EnableInClassList(StringTable.GetString588(), false);
      }

      private void OnPlayModeStateChanged(PlayModeStateChange obj)
      {
        UpdateIcons();
      }

      /// <summary>
      /// Drops any earlier subscription before reading the node's current managed reference, so
      /// calls from attach, bind and play-mode changes do not stack subscriptions from this row.
      /// Nodes that are not IActivatable show as inactive.
      /// </summary>
      private void UpdateIcons()
      {
        UnregisterToggle();

        _graphNode = _nodeEditor?.GetSerializedNode().ReferenceProperty.managedReferenceValue as Internal.IActivatable;

        if (_graphNode != null) {
          BoolListenerRegistry.SubscribeToBools(_graphNode, new Action<List<bool>>(UpdateIcons));
          UpdateIcons(_graphNode.IsActive);
        }
        else {
          UpdateIcons(false);
        }
      }

      private void UnregisterToggle()
      {
        if (_graphNode != null) {
          // A new delegate to the same method on the same instance compares equal to the one that
          // was subscribed.
          BoolListenerRegistry.UnsubscribeFromBools(_graphNode, new Action<List<bool>>(UpdateIcons));
          _graphNode = null;
        }
      }

      /// <summary>
      /// Applies only the last two values, in order, so the final state is the last value. For
      /// [true, false, true], startIndex is 1, so false and then true are applied and the row ends
      /// highlighted. An empty list changes nothing.
      /// </summary>
      private void UpdateIcons(List<bool> icons)
      {
        Int32 startIndex = Mathf.Max(icons.Count - 2, 0);

        for (Int32 i = startIndex; i < icons.Count; i++) {
          UpdateIcons(icons[i]);
        }
      }

      private void UpdateIcons(Boolean value)
      {
        EnableInClassList(StringTable.GetString589(), value);
        _colorAnimator.SetHighlighted(value);
      }

      /// <summary>
      /// Sets the property binding, tooltip, style classes and renamability. A null FixedTitle
      /// keeps the editable label, and a missing type icon or empty type text is hidden.
      /// UpdateIcons runs last, after _nodeEditor is set, so the subscription targets this node.
      /// </summary>
      public void Bind(NodeEditor nodeEditor)
      {
        _nodeEditor = nodeEditor;
        this.BindProperty(nodeEditor.GetSerializedNode().Property);

        userData = nodeEditor;

        nodeEditor.ApplyIconTooltip(_icon);
        AddToClassList(nodeEditor.GetBaseClassName());

        foreach (String className in nodeEditor.GetClassNames()) {
          AddToClassList(className);
        }

        m_ToggleElement.SetEditable(nodeEditor.Renamable);

        Title = nodeEditor.FixedTitle;

        Texture2D icon = nodeEditor.GetIcon();
        _typeIcon.style.display = icon != null ? DisplayStyle.Flex : DisplayStyle.None;
        _typeIcon.image = icon;

        String type = nodeEditor.GetTitle();
        _type.style.display = !String.IsNullOrEmpty(type) ? DisplayStyle.Flex : DisplayStyle.None;
        _type.text = type;

        nodeEditor.OnAttachElement(this);

        UpdateIcons();
      }

      /// <summary>
      /// Removes the classes that Bind added, using the same editor, before forgetting it. A row
      /// with no editor returns after only dropping its subscription.
      /// </summary>
      public void Unbind()
      {
        UnregisterToggle();

        if (_nodeEditor == null) {
          return;
        }

        RemoveFromClassList(_nodeEditor.GetBaseClassName());
        foreach (String className in _nodeEditor.GetClassNames()) {
          RemoveFromClassList(className);
        }
        _nodeEditor.OnRefreshElement(this);

        _nodeEditor = null;
      }

      private void BuildContextualMenu(ContextualMenuPopulateEvent evt)
      {
        if (!_nodeEditor.Renamable) {
          return;
        }

        DropdownMenu menu = evt.menu;

        menu.AppendAction(ShortcutUtility.GetLocalizedMenuText(StringTable.GetString53()), OnRenameNode, DropdownMenuAction.Status.Normal);
      }

      private void OnRenameNode(DropdownMenuAction dropdownMenuAction)
      {
        m_ToggleElement.BeginEdit();
      }
    }
  }
}
