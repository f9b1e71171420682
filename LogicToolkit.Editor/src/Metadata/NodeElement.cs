/*
 * Represents one node of a graph on its canvas as a UI Toolkit element. It builds a fixed tree of
 * child elements, binds that tree to the node's serialized data, and keeps the node's on-screen
 * position and size in step with a serialized `RectInt` bounds property. Width and height each
 * follow a `ResizeMode`, which sets both the style size and which resize handles appear. While
 * attached to a panel, the node listens to an activatable signal object, and that signal drives
 * the animated selection highlight. `AssignProperty` binds the element once it sits in a panel.
 * `ResetState` unbinds it and empties its containers so the element can be bound again.
 */
using System;
using System.Collections.Generic;
using App.Blackboard.Data;
using Connectors;
using Controls;
using Localization;
using LogicToolkit;
using LogicToolkit.Editors;
using LogicToolkit.UnityEditorBridge.UIElements.Extensions;
using PropertyDrawers;
using Reflection;
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.UIElements;

namespace Metadata
{
    internal class NodeElement : BindableElement
    {
        /// <summary>
        /// `ClipClass` and `FrameClass` are built by appending suffixes to `NodeClass`, so all
        /// three class names share its prefix.
        /// </summary>
        public static readonly string NodeClass = StringTable.GetString231();
        public static readonly string ClipClass = NodeClass + StringTable.GetString232();
        public static readonly string FrameClass = NodeClass + StringTable.GetString233();

        /// <summary>
        /// The graph view that hosts this node. It supplies coordinate conversion, the visibility
        /// viewport, selection toggling and the per-node highlight keyed by the node's Id.
        /// </summary>
        internal readonly GraphView Canvas;
        public readonly VisualElement Overlay;

        /// <summary>
        /// Colors resolved from custom style properties. Each is multiplied by `_tint` before it is
        /// written to the body or the content background.
        /// </summary>
        readonly ColorStyleBinding _bodyColor = new ColorStyleBinding(StringTable.GetString221());
        readonly ColorStyleBinding _contentColor = new ColorStyleBinding(StringTable.GetString222());

        readonly VisualElement _body;
        readonly VisualElement _headerContainer;
        readonly VisualElement _footerContainer;
        readonly EditableLabel _nameLabel;
        /// <summary>
        /// Null until `BindToProperty` runs, replaced on each later bind and set back to null by
        /// `ResetState`. `OnNodeViewGeometryChanged` and `SetBoundsAndSync` use it directly, so
        /// they assume a bind has already happened.
        /// </summary>
        SerializedPropertyBinding<RectInt> _boundsBinding;
        readonly Image _icon;
        readonly NodeEditor _editor;
        readonly CommentPanel _highlight;
        readonly VisualElement _content;
        readonly VisualElement _resizeOverlay;
        VisualElement _header;
        VisualElement _footer;
        readonly VisualElement _frame;
        readonly VisualElement _outline;
        /// <summary>
        /// Both modes start as Auto and `_resizeDirection` starts with no bits set, so a new node
        /// shows no resize handles until a mode becomes Manual.
        /// </summary>
        ResizeMode _widthMode = ResizeMode.Auto;
        ResizeMode _heightMode = ResizeMode.Auto;
        ResizeDirection _resizeDirection;
        /// <summary>
        /// Handle elements are created on first need and then kept here. Toggling a mode re-adds or
        /// removes the same element, so its `ResizeManipulator` is built only once per direction.
        /// </summary>
        readonly Dictionary<ResizeDirection, VisualElement> _resizeHandleElements = new Dictionary<ResizeDirection, VisualElement>();
        Color _tint = Color.white;
        /// <summary>
        /// Stays false until the name label has raised its first change event after binding.
        /// `ResetState` sets it back to false so the next binding's first event is again ignored.
        /// </summary>
        bool _titleBound;
        readonly VisualElement _titleContainer;
        /// <summary>
        /// Set when the bounds binding first submits a value. Until then, geometry changes are not
        /// written back to the serialized bounds.
        /// </summary>
        bool _resizeSubmitted;
        Internal.IActivatable _signal;
        readonly VisualElement _controlRow;
        string _title;
        readonly Label _titleLabel;
        /// <summary>
        /// Used as the style size only in Configurable mode. Until it is set, the null keyword
        /// leaves that dimension to the style sheet.
        /// </summary>
        StyleLength _fixedWidth = StyleKeyword.Null;
        StyleLength _fixedHeight = StyleKeyword.Null;
        /// <summary>
        /// When true, `GetContentRect` reports the body's rectangle in canvas content coordinates
        /// instead of this element's own layout.
        /// </summary>
        public bool UseBodyRect;
        readonly List<PortField> _ports = new List<PortField>();
        readonly ColorAnimator _colorAnimator;
        bool _selected;

        internal NodeItem GetBoundProperty() => _editor.GetSerializedNode();

        public NodeEditor GetEditor() => _editor;

        public VisualElement GetBody() => _body;

        public VisualElement GetHeader() => _header;

        /// <summary>
        /// Swaps the element shown in the header container. The old header is detached first, and
        /// passing null leaves the container empty. Setting the same element again does nothing.
        /// </summary>
        public void SetHeader(VisualElement header)
        {
            if (_header == header) return;
            if (_header != null)
            {
                _header.RemoveFromHierarchy();
            }

            _header = header;
            if (_header != null)
            {
                _headerContainer.Add(_header);
            }
        }

        public VisualElement GetFooter() => _footer;

        /// <summary>
        /// Works like `SetHeader`, but for the footer container.
        /// </summary>
        public void SetFooter(VisualElement footer)
        {
            if (_footer == footer) return;
            if (_footer != null)
            {
                _footer.RemoveFromHierarchy();
            }

            _footer = footer;
            if (_footer != null)
            {
                _footerContainer.Add(_footer);
            }
        }

        /// <summary>
        /// Children added through `Add` go into `_content`. The constructor therefore uses
        /// `hierarchy.Add` to place the structural children directly under the node.
        /// </summary>
        public override VisualElement contentContainer => _content;

        public VisualElement GetFrame() => _frame;

        public VisualElement GetOutline() => _outline;

        public Color GetTint() => _tint;

        /// <summary>
        /// Both background colors are recomputed as the resolved color times the tint, component by
        /// component. For example, a resolved (0.2, 0.2, 0.2, 1) with tint (1, 0.5, 0.5, 1) gives
        /// (0.2, 0.1, 0.1, 1). The default white leaves the colors unchanged.
        /// </summary>
        public void SetTint(Color tint)
        {
            if (_tint == tint) return;
            _tint = tint;
            UpdateTopBackgroundColor();
            UpdateBackgroundColor();
        }

        internal ResizeMode GetWidthMode() => _widthMode;

        /// <summary>
        /// First re-applies the stored bounds so `style.width` follows the new mode. Then it sets
        /// or clears the Left and Right bits. A handle whose direction combines several bits
        /// appears only when all of those bits are set, so corner-type handles need both modes to
        /// be Manual.
        /// </summary>
        internal void SetWidthMode(ResizeMode mode)
        {
            if (_widthMode == mode) return;
            _widthMode = mode;
            if (_boundsBinding != null)
            {
                SetLayoutBounds(_boundsBinding.Value());
            }

            if (_widthMode == ResizeMode.Manual)
            {
                _resizeDirection |= ResizeDirection.Left | ResizeDirection.Right;
            }
            else
            {
                _resizeDirection &= ~(ResizeDirection.Left | ResizeDirection.Right);
            }

            OnResizeDirectionUpdated();
        }

        internal ResizeMode GetHeightMode() => _heightMode;

        /// <summary>
        /// Works like `SetWidthMode`, but for height and the Top and Bottom bits.
        /// </summary>
        internal void SetHeightMode(ResizeMode mode)
        {
            if (_heightMode == mode) return;
            _heightMode = mode;
            if (_boundsBinding != null)
            {
                SetLayoutBounds(_boundsBinding.Value());
            }

            if (_heightMode == ResizeMode.Manual)
            {
                _resizeDirection |= ResizeDirection.Top | ResizeDirection.Bottom;
            }
            else
            {
                _resizeDirection &= ~(ResizeDirection.Top | ResizeDirection.Bottom);
            }

            OnResizeDirectionUpdated();
        }

        public VisualElement GetControlRow() => _controlRow;

        /// <summary>
        /// Shows or hides the node's settings button. The node view draws no settings button of its
        /// own, so there is nothing to hide.
        /// </summary>
        public void ShowSettingsButton(bool show)
        {
        }

        public Func<string, string> GetLabelFormatter() => _nameLabel.ValueTransform;

        public void SetLabelFormatter(Func<string, string> formatter) => _nameLabel.ValueTransform = formatter;

        /// <summary>
        /// UI Toolkit draws later siblings above earlier ones. So the highlight panel sits behind
        /// everything, and the frame and outline are drawn above the clip and the resize overlay.
        /// </summary>
        internal NodeElement(GraphView canvas, NodeEditor editor)
        {
            Canvas = canvas;
            _editor = editor;
            // Tells the renderer that this element's transform changes often, as it does when the
            // node is moved.
            usageHints = UsageHints.DynamicTransform;
            // The root node element is not picked by the pointer itself. Clicks land on children
            // that keep the default picking mode, such as the body and content, and then reach the
            // root through event propagation.
            pickingMode = PickingMode.Ignore;
            focusable = true;
            style.position = Position.Absolute;
            AddToClassList(NodeClass);

            _highlight = new CommentPanel(this);
            hierarchy.Add(_highlight);

            VisualElement clip = new VisualElement {pickingMode = PickingMode.Ignore};
            clip.AddToClassList(ClipClass);
            hierarchy.Add(clip);

            // Stretches over the whole node. `OnResizeDirectionUpdated` places the resize handle
            // elements inside it.
            _resizeOverlay = new VisualElement() {pickingMode = PickingMode.Ignore, style = {position = Position.Absolute, left = 0, top = 0, bottom = 0, right = 0}};
            hierarchy.Add(_resizeOverlay);

            Overlay = new VisualElement() {pickingMode = PickingMode.Ignore, style = {position = Position.Absolute }};
            hierarchy.Add(Overlay);

            _frame = new VisualElement {pickingMode = PickingMode.Ignore};
            _frame.AddToClassList(FrameClass);
            hierarchy.Add(_frame);

            _outline = new VisualElement() {pickingMode = PickingMode.Ignore, style = {position = Position.Absolute }};
            hierarchy.Add(_outline);

            _body = new VisualElement();
            _body.AddToClassList(StringTable.GetString223());
            _frame.Add(_body);

            // A flex shrink of zero keeps the header at its full height when the body is short of
            // space. The footer container is set the same way.
            _headerContainer = new VisualElement {style = {flexShrink = 0.0f}};
            _headerContainer.AddToClassList(StringTable.GetString224());
            _body.Add(_headerContainer);

            _icon = new Image() {scaleMode = ScaleMode.ScaleToFit};
            _icon.AddToClassList(StringTable.GetString225());
            _body.Add(_icon);

            _titleContainer = new VisualElement();
            _titleContainer.AddToClassList(StringTable.GetString226());
            _body.Add(_titleContainer);

            EditableLabel nameLabel = new EditableLabel();
            nameLabel.SetFocusSource(this);
            // The label binds by path relative to whatever property `BindToProperty` later binds
            // this element to. Its value is therefore the node's stored title.
            nameLabel.bindingPath = Internal.NodeRecord.TitleKey();
            nameLabel.DoubleClickEdit = true;
            _nameLabel = nameLabel;
            _nameLabel.RegisterValueChangedCallback(evt =>
            {
                // Only change events raised by the name label itself count, so value changes from
                // other fields are ignored here.
                if (evt.target == _nameLabel)
                {
                    // The first change event comes from binding the name, not from the user, so it
                    // does not re-sort the node list; only later edits do.
                    if (_titleBound)
                    {
                        editor.GraphEditor.NodeListView.SortNodes();
                    }

                    _titleBound = true;
                }
            });
            _titleContainer.Add(_nameLabel);

            _controlRow = new VisualElement {style = {flexDirection = FlexDirection.Row}};
            _body.Add(_controlRow);

            _footerContainer = new VisualElement {style = {flexShrink = 0.0f}};
            _body.Add(_footerContainer);

            _titleLabel = new Label();
            _titleLabel.AddToClassList(StringTable.GetString228());
            // The static title label receives the same class as the editable label's inner
            // `Label`, so both look alike when `SetTitle` swaps them.
            Label titleInputLabel = _nameLabel.Q<Label>(className: EditableLabel.LabelClassName);
            titleInputLabel.AddToClassList(StringTable.GetString228());

            _content = new VisualElement();
            _content.AddToClassList(StringTable.GetString229());
            _content.AddToClassList(StringTable.GetString58());
            _content.RegisterCallback<CustomStyleResolvedEvent>(e =>
            {
                ICustomStyle customStyle = e.customStyle;

                _contentColor.ResolveFromStyle(customStyle);
                UpdateBackgroundColor();
            });
            _frame.Add(_content);
            // When the press lands inside a reorderable `ListView` (the search starts at the
            // target and walks up), propagation stops. Handlers further up that listen in the
            // bubble phase then miss the press, which leaves the drag to the list. The
            // trickle-down `OnMouseDown` has already run by then.
            _content.RegisterCallback<MouseDownEvent>(evt =>
            {
                VisualElement target = evt.target as VisualElement;
                ListView listView = target.GetFirstOfType<ListView>();
                if (listView != null && listView.reorderable)
                {
                    evt.StopPropagation();
                }
            });

            ContextualMenuManipulator menuManipulator = new ContextualMenuManipulator(BuildContextualMenu);
            this.AddManipulator(menuManipulator);
            // Registered for the trickle-down phase, so the node is brought to the front before
            // any child handles the press.
            RegisterCallback<MouseDownEvent>(OnMouseDown, TrickleDown.TrickleDown);

            RegisterCallback<GeometryChangedEvent>(OnNodeViewGeometryChanged);
            RegisterCallback<AttachToPanelEvent>(OnAttachedToPanel);
            RegisterCallback<DetachFromPanelEvent>(OnDetachedFromPanel);
            RegisterCallback<CustomStyleResolvedEvent>(evt =>
            {
                ICustomStyle customStyle = evt.customStyle;

                _bodyColor.ResolveFromStyle(customStyle);
                UpdateTopBackgroundColor();
            });

            _colorAnimator = new ColorAnimator(this) {Duration = 1000L};

            // The animator fades the clip element's four border colors, so a selection highlight
            // shows up as a colored border.
            AddConnection(new BorderTopColorBinding(clip));
            AddConnection(new BorderBottomColorBinding(clip));
            AddConnection(new BorderLeftColorBinding(clip));
            AddConnection(new BorderRightColorBinding(clip));

            this.AddManipulator(new SelectionMoveManipulator());

            // On each play mode change, the node reads the signal object again. The subscription
            // then follows whatever object the property holds at that moment.
            this.AddManipulator(new PlayModeListener(OnPlayModeChanged));
        }

        /// <summary>
        /// Walks every handle direction. A handle is shown only when all of its bits are in
        /// `_resizeDirection`. Its element is then fetched from the cache or created once, and
        /// added to the overlay. Otherwise any cached element for that direction is detached but
        /// kept.
        /// </summary>
        void OnResizeDirectionUpdated()
        {
            foreach (ResizeHandle handle in ResizeHandle.GetAll())
            {
                if ((_resizeDirection & handle.Direction) == handle.Direction)
                {
                    if (!_resizeHandleElements.TryGetValue(handle.Direction, out VisualElement child))
                    {
                        child = new VisualElement();
                        child.AddToClassList(handle.ClassName);
                        child.AddManipulator(new ResizeManipulator(this, handle.Direction));
                        _resizeHandleElements.Add(handle.Direction, child);
                    }

                    _resizeOverlay.Add(child);
                }
                else if (_resizeHandleElements.TryGetValue(handle.Direction, out VisualElement existing))
                {
                    existing.RemoveFromHierarchy();
                }
            }
        }

        public bool GetHighlighted() => _highlight.Pinned;

        public void SetHighlighted(bool highlighted) => _highlight.Pinned = highlighted;

        internal CommentPanel GetHighlight() => _highlight;

        void OnAttachedToPanel(AttachToPanelEvent evt)
        {
            SubscribeToSignal();
            Canvas.AddLayoutChangedHandler(OnVisibilityCheck);
        }

        void OnDetachedFromPanel(DetachFromPanelEvent evt)
        {
            UnsubscribeFromSignal();
            Canvas.RemoveLayoutChangedHandler(OnVisibilityCheck);
        }

        /// <summary>
        /// Unsubscribes first, so calls from attach and from play mode changes never stack
        /// listeners. The node's managed reference is used as the signal only if it implements
        /// `IActivatable`. The selection state is then synced to its current `IsActive`.
        /// </summary>
        void SubscribeToSignal()
        {
            UnsubscribeFromSignal();
            _signal = GetBoundProperty().ReferenceProperty.managedReferenceValue as Internal.IActivatable;
            if (_signal != null)
            {
                BoolListenerRegistry.SubscribeToBools(_signal, OnSignalValues);
                TrySetSelected(_signal.IsActive);
            }
        }

        void UnsubscribeFromSignal()
        {
            if (_signal != null)
            {
                BoolListenerRegistry.UnsubscribeFromBools(_signal, OnSignalValues);
                _signal = null;
            }
        }

        void OnPlayModeChanged(PlayModeStateChange obj)
        {
            SubscribeToSignal();
        }

        /// <summary>
        /// Only the last two values are applied, in order, and each passes through `SetSelected`.
        /// With 5 values the offset is 3, so indices 3 and 4 are applied. With 1 value the offset
        /// is 0. The final state always equals the last value.
        /// </summary>
        void OnSignalValues(List<bool> values)
        {
            int offset = Mathf.Max(values.Count - 2, 0);
            for (int i = offset; i < values.Count; i++)
            {
                TrySetSelected(values[i]);
            }
        }

        void TrySetSelected(bool selected)
        {
            // Skips the update when the editor, its node property, the serialized object or the
            // target object is missing. This keeps `SetSelected` from reaching `GetBoundProperty`
            // without a live node.
            if (_editor?.NodeProperty?.serializedObject?.targetObject == null) return;
            SetSelected(selected);
        }

        public bool GetNameEnabled() => _nameLabel.GetEditable();

        public void SetNameEnabled(bool enabled)
        {
            _nameLabel.SetEditable(enabled);
        }

        public string GetTitle() => _title;

        /// <summary>
        /// A non-null title replaces the editable name label with the static label. Null puts the
        /// editable label back. An empty string counts as non-null, so it shows an empty static
        /// title.
        /// </summary>
        public void SetTitle(string title)
        {
            if (_title != title)
            {
                _title = title;
                if (_title == null)
                {
                    _titleLabel.RemoveFromHierarchy();
                    _titleContainer.Add(_nameLabel);
                }
                else
                {
                    _nameLabel.RemoveFromHierarchy();
                    _titleLabel.text = _title;
                    _titleContainer.Add(_titleLabel);
                }
            }
        }

        /// <summary>
        /// A separator is added only when earlier handlers already added items. Rename appears only
        /// while the name is editable. The highlight entry shows checked while the highlight is
        /// pinned. The editor then adds its own items, followed by copy, paste and delete entries
        /// that enable themselves from the current selection. Propagation stops at the end, so
        /// ancestors add nothing more to this menu.
        /// </summary>
        void BuildContextualMenu(ContextualMenuPopulateEvent evt)
        {
            DropdownMenu menu = evt.menu;
            if (menu.MenuItems().Count > 0)
            {
                menu.AppendSeparator();
            }

            if (GetNameEnabled())
            {
                menu.AppendAction(ShortcutUtility.GetLocalizedMenuText(StringTable.GetString53()), OnRenameClicked, DropdownMenuAction.Status.Normal);
            }

            menu.AppendAction(L10n.Tr(StringTable.GetString197()), OnHighlightClicked, OnHighlightStatus);

            if (_editor != null)
            {
                _editor.OnContextualMenu(evt);
            }

            menu.AppendSeparator();

            menu.AppendAction(ShortcutUtility.GetLocalizedMenuText(StringTable.GetString229()), OnCopyNodeClicked, OnCopyNodeStatus);
            menu.AppendAction(ShortcutUtility.GetLocalizedMenuText(StringTable.GetString230()), OnPasteNodeClicked, OnPasteNodeStatus);
            menu.AppendAction(ShortcutUtility.GetLocalizedMenuText(StringTable.GetString125()), OnDeleteNodeClicked, OnDeleteNodeStatus);

            ContextMenuBuilder.PopulateDropdownMenu(menu, _editor.NodeType, _editor.NodeProperty.managedReferenceValue, true);
            evt.StopPropagation();
        }

        /// <summary>
        /// Starts inline editing of the name label. The rename menu action uses it.
        /// </summary>
        public void ClearNameField()
        {
            _nameLabel.BeginEdit();
        }

        /// <summary>
        /// Binds the whole element to the node's property, which the name label's relative path
        /// resolves against. Any previous bounds binding is unbound before a new one is created.
        /// The new binding reports submitted values to `OnResizableSubmitCallback`.
        /// </summary>
        void BindToProperty(NodeItem item)
        {
            this.BindProperty(item.Property);

            if (_boundsBinding != null)
            {
                _boundsBinding.Unbind();
                _boundsBinding = null;
            }

            _boundsBinding = new SerializedPropertyBinding<RectInt>(item.BoundsProperty, OnResizableSubmitCallback);
            this.AddManipulator(_boundsBinding);
        }

        /// <summary>
        /// Binding needs the element to be in a panel. When it is not yet attached, a local handler
        /// does the binding on the first `AttachToPanel` and then unregisters itself, so it runs
        /// once. The icon tooltip is applied right away in both cases.
        /// </summary>
        internal void AssignProperty(NodeItem item)
        {
            if (panel != null)
            {
                BindToProperty(item);
            }
            else
            {
                RegisterCallback<AttachToPanelEvent>(InitializeAttachToPanel);

                void InitializeAttachToPanel(AttachToPanelEvent evt)
                {
                    BindToProperty(item);
                    UnregisterCallback<AttachToPanelEvent>(InitializeAttachToPanel);
                }
            }

            _editor.ApplyIconTooltip(_icon);
        }

        /// <summary>
        /// Unbinding runs inside a try block, so any exception is logged and the containers are
        /// still cleared. Clearing also resets `_titleBound`.
        /// </summary>
        internal void ResetState()
        {
            try
            {
                this.Unbind();
                if (_boundsBinding != null)
                {
                    _boundsBinding.Unbind();
                    _boundsBinding = null;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            _headerContainer.Clear();
            _content.Clear();
            _footerContainer.Clear();
            _controlRow.Clear();
            _titleBound = false;
        }

        /// <summary>
        /// The layout is converted to whole numbers by rounding its position and size separately.
        /// </summary>
        public RectInt GetLayoutBounds()
        {
            return new RectInt(Vector2Int.RoundToInt(layout.position), Vector2Int.RoundToInt(layout.size));
        }

        /// <summary>
        /// The value is clamped by the canvas first. Position always comes from the value, and each
        /// dimension depends on its mode: Auto gives the auto keyword, Manual uses the value, and
        /// Configurable uses the fixed size. For example, (10, 20, 300, 0) with width Manual and
        /// height Auto sets left 10, top 20, width 300 and height auto.
        /// </summary>
        public void SetLayoutBounds(RectInt value)
        {
            value = GraphView.ClampRect(value);
            style.left = value.x;
            style.top = value.y;
            switch (_widthMode)
            {
                case ResizeMode.Auto:
                    style.width = StyleKeyword.Auto;
                    break;
                case ResizeMode.Manual:
                    style.width = value.width;
                    break;
                case ResizeMode.Configurable:
                    style.width = _fixedWidth;
                    break;
            }

            switch (_heightMode)
            {
                case ResizeMode.Auto:
                    style.height = StyleKeyword.Auto;
                    break;
                case ResizeMode.Manual:
                    style.height = value.height;
                    break;
                case ResizeMode.Configurable:
                    style.height = _fixedHeight;
                    break;
            }
        }

        public StyleLength GetFixedWidth() => _fixedWidth;

        /// <summary>
        /// Takes effect at once only in Configurable mode. In other modes it is stored and applied
        /// by `SetLayoutBounds` once the width mode is Configurable.
        /// </summary>
        public void SetFixedWidth(StyleLength width)
        {
            _fixedWidth = width;
            if (_widthMode == ResizeMode.Configurable)
            {
                style.width = _fixedWidth;
            }
        }

        public StyleLength GetFixedHeight() => _fixedHeight;

        public void SetFixedHeight(StyleLength height)
        {
            _fixedHeight = height;
            if (_heightMode == ResizeMode.Configurable)
            {
                style.height = _fixedHeight;
            }
        }

        /// <summary>
        /// Converts the canvas viewport, from its origin to its layout size, into this element's
        /// coordinates. The node is hidden whenever its bounding box does not overlap that area.
        /// This runs on every canvas layout change and after bounds are written back.
        /// </summary>
        void OnVisibilityCheck()
        {
            Rect boundingBox = this.GetBoundingBox();
            Rect visibilityRect = Canvas.ChangeCoordinatesTo(this, new Rect(Vector2.zero, Canvas.layout.size));
            visible = boundingBox.Overlaps(visibilityRect);
        }

        /// <summary>
        /// Ignored until the binding has submitted a value, so early layout passes cannot overwrite
        /// the stored bounds. Position is rounded. A Manual dimension stores its rounded layout
        /// size, and any other mode stores 0. For example, layout (12.4, 30.6, 250.7, 80) with
        /// width Manual and height Auto stores (12, 31, 251, 0).
        /// </summary>
        void OnNodeViewGeometryChanged(GeometryChangedEvent evt)
        {
            if (!_resizeSubmitted) return;
            RectInt r = _boundsBinding.Value();
            r.position = Vector2Int.RoundToInt(layout.position);
            if (_widthMode == ResizeMode.Manual)
            {
                r.width = Mathf.RoundToInt(layout.width);
            }
            else
            {
                r.width = 0;
            }

            if (_heightMode == ResizeMode.Manual)
            {
                r.height = Mathf.RoundToInt(layout.height);
            }
            else
            {
                r.height = 0;
            }
            _boundsBinding.SetValue(r);
            _editor.OnInitialize();
            OnVisibilityCheck();
        }

        /// <summary>
        /// The body's layout is relative to its parent, so that parent is passed when converting to
        /// canvas content coordinates. The other branch returns this element's layout relative to
        /// its own parent.
        /// </summary>
        public Rect GetContentRect()
        {
            if (UseBodyRect)
            {
                return Canvas.LocalToContent(_body.parent, _body.layout);
            }
            else return layout;
        }

        /// <summary>
        /// A right click passes this node to the canvas selection toggle before the context menu
        /// opens. Any button then moves the node last among its siblings, so it is drawn on top.
        /// </summary>
        void OnMouseDown(MouseDownEvent evt)
        {
            if (evt.button == 1)
            {
                Canvas.ToggleNodeSelection(this, false);
            }
            BringToFront();
        }

        internal int GetPortCount() => _ports.Count;

        internal PortField GetPort(int index) => _ports[index];

        internal void AddPort(PortField port)
        {
            _ports.Add(port);
        }

        internal void RemovePort(PortField port)
        {
            _ports.Remove(port);
        }

        internal bool CanConnect(NodeElement other, PortType type, Type valueType)
        {
            return Canvas.GetGraphEditor().CanReachNodeThroughReroutes(GetEditor(), other.GetEditor(), type, valueType);
        }

        internal void AddConnection(ColorHighlight target)
        {
            _colorAnimator.AddTarget(target);
        }

        internal void RemoveConnection(ColorHighlight target)
        {
            _colorAnimator.RemoveTarget(target);
        }

        public bool GetSelected() => _selected;

        /// <summary>
        /// Repeated values do nothing. A change starts the border color animation and updates the
        /// canvas highlight for the bound node's Id.
        /// </summary>
        public void SetSelected(bool selected)
        {
            if (_selected == selected) return;
            _selected = selected;
            _colorAnimator.SetHighlighted(selected);
            Canvas.SetNodeHighlight(GetBoundProperty().Id, selected);
        }

        void UpdateTopBackgroundColor()
        {
            _body.style.backgroundColor = _bodyColor.GetResolvedValue() * _tint;
        }

        void UpdateBackgroundColor()
        {
            _content.style.backgroundColor = _contentColor.GetResolvedValue() * _tint;
        }

        /// <summary>
        /// Applies the style, then clamps its own copy of the rectangle and stores 0 for each
        /// dimension that is not Manual. The result is written to both the binding and the
        /// serialized bounds property. For example, (5, 5, 200, 120) with width Manual and height
        /// Auto is stored as (5, 5, 200, 0), assuming the clamp leaves it unchanged.
        /// </summary>
        internal void SetBoundsAndSync(RectInt r)
        {
            SetLayoutBounds(r);
            r = GraphView.ClampRect(r);
            if (_widthMode != ResizeMode.Manual)
            {
                r.width = 0;
            }

            if (_heightMode != ResizeMode.Manual)
            {
                r.height = 0;
            }
            _boundsBinding.WriteValue(r);
            _editor.GetSerializedNode().BoundsProperty.rectIntValue = r;
        }

        void OnRenameClicked(DropdownMenuAction action)
        {
            ClearNameField();
        }

        void OnHighlightClicked(DropdownMenuAction action)
        {
            SetHighlighted(!GetHighlighted());
        }

        DropdownMenuAction.Status OnHighlightStatus(DropdownMenuAction action)
        {
            return GetHighlighted() ? DropdownMenuAction.Status.Checked : DropdownMenuAction.Status.Normal;
        }

        void OnCopyNodeClicked(DropdownMenuAction action)
        {
            _editor.GraphEditor.CopySelection();
        }

        DropdownMenuAction.Status OnCopyNodeStatus(DropdownMenuAction action)
        {
            return _editor.GraphEditor.SelectionHasNodes() ? DropdownMenuAction.Status.Normal : DropdownMenuAction.Status.Disabled;
        }

        /// <summary>
        /// The menu's mouse position is in world coordinates, so it is converted to canvas content
        /// coordinates before the paste.
        /// </summary>
        void OnPasteNodeClicked(DropdownMenuAction action)
        {
            _editor.GraphEditor.PasteNodes(Canvas.WorldToContent(action.eventInfo.mousePosition));
        }

        DropdownMenuAction.Status OnPasteNodeStatus(DropdownMenuAction action)
        {
            return _editor.GraphEditor.CanPasteNodes() ? DropdownMenuAction.Status.Normal : DropdownMenuAction.Status.Disabled;
        }

        void OnDeleteNodeClicked(DropdownMenuAction action)
        {
            _editor.GraphEditor.DeleteSelection();
        }

        DropdownMenuAction.Status OnDeleteNodeStatus(DropdownMenuAction action)
        {
            return _editor.GraphEditor.SelectionHasEditableNodes() ? DropdownMenuAction.Status.Normal : DropdownMenuAction.Status.Disabled;
        }

        /// <summary>
        /// Called when the bounds binding delivers a value. It turns on geometry write-back and
        /// applies the rectangle through the current modes.
        /// </summary>
        void OnResizableSubmitCallback(RectInt r)
        {
            _resizeSubmitted = true;
            SetLayoutBounds(r);
        }

        /// <summary>
        /// One entry per named `ResizeDirection` value, built once by the static constructor. Each
        /// class name is a fixed prefix followed by the lowercase name of the enum value.
        /// </summary>
        struct ResizeHandle
        {
            static readonly ResizeHandle[] _allItems;

            public readonly ResizeDirection Direction;
            public readonly string ClassName;

            public static IEnumerable<ResizeHandle> GetAll() => _allItems;

            static ResizeHandle()
            {
                Array directionValues = Enum.GetValues(typeof(ResizeDirection));
                _allItems = new ResizeHandle[directionValues.Length];
                for (int i = 0; i < directionValues.Length; i++)
                {
                    _allItems[i] = new ResizeHandle((ResizeDirection)directionValues.GetValue(i));
                }
            }

            ResizeHandle(ResizeDirection direction)
            {
                Direction = direction;
                ClassName = StringTable.GetString587() + direction.ToString().ToLower();
            }
        }
    }
}
