/*
 * Drives the editor side of one graph node. It owns a NodeElement placed in the graph view and a
 * NodeStateIcon placed in the overlay, and keeps both in step for layer, selection and class
 * names. Initialize must run first to create the two views for a GraphEditor. BindNode then
 * attaches a NodeItem, takes the node's runtime type from its managed reference, applies the
 * title, resize and class settings from attributes, and builds content through the virtual
 * OnSetupElement, CreateElement and OnSetupContents hooks. RemoveNode deletes wires, while
 * DisposeNode detaches both views and releases the bound NodeItem.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LogicToolkit.UnityEditorBridge.UIElements;
using LogicToolkit.UnityEditorBridge;
using UnityEngine;
using UnityEngine.UIElements;
using UnityEditor;
using UnityEditor.UIElements;
using Metadata;
using PropertyDrawers;
using Localization;
using Controls;
using ComponentTypes;

namespace LogicToolkit.Editors
{
    /// <summary>
    /// UIツールキットの基本要素であるノードビジュアルと、
    /// それに関わる設定時のUIを提供します。
    /// </summary>
    public class NodeEditor
    {
        /// <summary>
        /// Layer that both views belong on; SetLayer moves a view only when it is already attached
        /// to a panel.
        /// </summary>
        NodeLayer layer = NodeLayer.Normal;
        private NodeElement view;
        /// <summary>
        /// Companion view hosted in the overlay rather than the graph view; it mirrors the
        /// selection state and class names of view.
        /// </summary>
        private NodeStateIcon lines;
        internal int sortOrder = 0;

        GraphEditor graphEditor;
        private NodeItem serializedNode;

        internal NodeElement GetNodeView() => view;
        internal NodeStateIcon GetNodeBackgroundView() => lines;
        internal NodeLayer GetLayer() => layer;
        /// <summary>
        /// Returns early on an unchanged value. Views not yet in a panel only record the new layer,
        /// and a layer lookup that yields null moves nothing.
        /// </summary>
        internal void SetLayer(NodeLayer value)
        {
            if (layer == value) return;
            layer = value;
            if (GetNodeView().panel is object)
            {
                GraphEditor.GetGraphView().GetLayerElement(value)?.Add(GetNodeView());
            }
            if (GetNodeBackgroundView().panel is object)
            {
                // Nodes whose type carries Internal.ClassOnlyAttribute, or that have no resolved type, never
                // have their background view placed on an overlay layer.
                if (NodeType is object && !NodeType.IsDefined(typeof(Internal.ClassOnlyAttribute), true))
                {
                    GraphEditor.GetOverlay().GetLayer(value)?.Add(GetNodeBackgroundView());
                }
            }
        }
        internal NodeItem GetSerializedNode() => serializedNode;
        private void SetSerializedNode(NodeItem node) => serializedNode = node;

        /// <summary>
        /// Throws when no NodeItem is bound, because GetSerializedNode returns null before BindNode
        /// and after EditorOnlyDispose.
        /// </summary>
        public SerializedProperty NodeProperty => GetSerializedNode().ReferenceProperty;
        public GraphEditor GraphEditor => graphEditor;

        /// <summary>
        /// Bypass is refused while the node view is selected and for node types whose
        /// NodeKindAttribute includes the UI flag. Every other case allows it, including a managed
        /// reference that is not a Node. RerouteNodeEditor uses this to enable its remove item.
        /// </summary>
        internal virtual bool IsBypassAllowed()
        {
            if (view.GetSelected())
            {
                return false;
            }
            else
            {
                Node v = NodeProperty.managedReferenceValue as Node;
                if (v is object)
                {
                    Type type = v.GetType();
                    Internal.NodeKindAttribute rerouteAttr = Core.AttributeCache.GetAttribute<Internal.NodeKindAttribute>(type);
                    // The mask comparison means that other NodeAttributes flags set alongside UI
                    // do not change the result.
                    if (rerouteAttr is object && (rerouteAttr.Attributes & LogicToolkit.NodeAttributes.UI) == LogicToolkit.NodeAttributes.UI)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        private string ussClassName;
        internal string GetBaseClassName() => ussClassName;
        private void SetBaseClassName(string value) => ussClassName = value;

        internal int GetPortCount() => view.GetPortCount();
        internal PortConnector GetPortConnector(int index) => view.GetPort(index).PortConnector;

        /// <summary>
        /// Copied from the bound NodeItem in BindNode and not cleared when the item is released.
        /// </summary>
        public long Id { get; private set; }
        private ReadOnlyCollection<string> ussClasses;
        internal ReadOnlyCollection<string> GetClassNames() => ussClasses;
        private void SetClassNames(ReadOnlyCollection<string> value) => ussClasses = value;

        /// <summary>
        /// The setter does nothing for an unchanged value; otherwise it pushes the checked state to
        /// both views so their styles agree.
        /// </summary>
        public bool Selected
        {
            get => isSelected;
            internal set
            {
                if (isSelected == value) return;
                isSelected = value;
                VisualElementBridge.SetChecked(view, isSelected);
                VisualElementBridge.SetChecked(lines, isSelected);
            }
        }
        private Type nodeType;
        public Type NodeType => nodeType;

        /// <summary>
        /// The type's non-generic name comes first, then each non-empty UssClassName from its
        /// UssClassAttribute entries in enumeration order, with no duplicate filtering. A null type
        /// yields a single fallback class from the string table, so unresolved nodes still get one
        /// class.
        /// </summary>
        internal static List<string> BuildClassList(Type nodeType)
        {
            List<string> ussList = new List<string>();

            if (nodeType is object)
            {
                ussList.Add(SearchUtility.GetNonGenericName(nodeType));
                foreach (Internal.UssClassAttribute attr in Core.AttributeCache.EnumerateAttributes<Internal.UssClassAttribute>(nodeType))
                {
                    if (!string.IsNullOrEmpty(attr.UssClassName))
                    {
                        ussList.Add(attr.UssClassName);
                    }
                }
            }
            else
            {
                ussList.Add(StringTable.GetString155());
            }

            return ussList;
        }

        bool renamable;
        /// <summary>
        /// Renamable is true if FixedTitle is null, otherwise does false.
        /// </summary>
        public bool Renamable => renamable;
        string fixedTitle;
        public string FixedTitle => fixedTitle;
        /// <summary>
        /// This property value uses FixedTitle if it's assigned, otherwise uses Title.
        /// </summary>
        public virtual string DisplayName => fixedTitle ?? GetSerializedNode().NameProperty.stringValue;

        string contentName = null;
        Texture2D contentIcon = null;
        internal string GetTitle() => contentName;
        internal Texture2D GetIcon() => contentIcon;
        /// <summary>
        /// Resolves the title and icon of the component held in the node's component field. Both
        /// stay null when the type is missing, has no valid field group, or uses a collection
        /// group. A missing component yields a localized fallback name and a warning icon. An
        /// ExtendedComponent is unwrapped one level through its inner component field before its
        /// display name and icon are read.
        /// </summary>
        private void LookupNodeContent()
        {
            // NodeTypeがnullなら対象がないため、この検索は行いません。
            if (nodeType is null)
            {
                contentName = null;
                contentIcon = null;
                return;
            }

            var nodeAttr = FieldGroupInfo.GetFor(nodeType);
            // NodeAttributeを持たないクラスは行いません。
            if (!nodeAttr.IsValid())
            {
                contentName = null;
                contentIcon = null;
                return;
            }

            // Polymorphicなら検索しない。
            else if (nodeAttr.IsCollection)
            {
                contentName = null;
                contentIcon = null;
                return;
            }
            // FindPropertyRelative yields null when the node has no field with the group's field
            // name.
            SerializedProperty propComponent = NodeProperty.FindPropertyRelative(nodeAttr.Group.FieldName);
            // 対象ノードが存在していなければ
            if (propComponent is null)
            {
                contentName = null;
                contentIcon = null;
            }
            else
            {
                // serializeReferenceなので、FieldNameで取れるのはComponentノードになる。
                SerializedProperty referenceProperty = ManagedReferenceEditor<DefaultSettings>.FindReferenceProperty(propComponent);
                NodeComponent component = referenceProperty.managedReferenceValue as NodeComponent;
                if (component is null)
                {
                    contentName = L10n.Tr(StringTable.GetString122());
                    contentIcon = MemberIcons.WarningIcon;
                }
                else
                {
                    Type contentType = component.GetType();
                    // ExtandedComponentは解凍する
                    if (typeof(ExtendedComponent).IsAssignableFrom(contentType))
                    {
                        propComponent = referenceProperty.FindPropertyRelative(ExtendedComponent.ComponentFieldName());
                        if (propComponent is null)
                        {
                            contentName = L10n.Tr(StringTable.GetString122());
                            contentIcon = MemberIcons.WarningIcon;
                            return;
                        }
                        referenceProperty = ManagedReferenceEditor<DefaultSettings>.FindReferenceProperty(propComponent);
                        component = referenceProperty.managedReferenceValue as NodeComponent;
                        if (component is null)
                        {
                            contentName = L10n.Tr(StringTable.GetString122());
                            contentIcon = MemberIcons.WarningIcon;
                            return;
                        }
                        contentType = component.GetType();
                    }

                    // Name and icon come from the unwrapped type, so a wrapped component shows as
                    // the component inside it.
                    TypeMenuInfo contentAttr = TypeMenuInfo.Get(contentType);
                    contentIcon = MemberIcons.IconForMember(contentType);
                    contentName = contentAttr.DisplayName;
                }
            }
        }

        bool isCollapsed;
        internal bool GetCollapsedState() => isCollapsed;
        /// <summary>
        /// An unchanged value returns early. The state is stored even before Initialize, and the
        /// class list is updated only once view exists.
        /// </summary>
        internal void SetCollapsed(bool collapsed)
        {
            if (isCollapsed == collapsed) return;
            isCollapsed = collapsed;
            if (view is object)
            {
                view.EnableInClassList(collapsedClassName, !isCollapsed);
            }
        }

        bool isSelected = false;
        /// <summary>
        /// Must run before BindNode or BuildNodeElement, which dereference view and lines. The base
        /// class name comes from this editor's own type, not the node type. It is added to both
        /// views before OnInitializeView, so subclasses such as the reroute editor can change
        /// sizing there before any binding.
        /// </summary>
        internal void Initialize(GraphEditor editor)
        {
            graphEditor = editor;

            Type type = this.GetType();
            SetBaseClassName(SearchUtility.GetNonGenericName(type));

            view = new NodeElement(editor.GetGraphView(), this);
            view.AddToClassList(GetBaseClassName());
            lines = new NodeStateIcon(editor.GetOverlay(), this);
            lines.AddToClassList(GetBaseClassName());
            OnInitializeView();
        }
        internal virtual void OnAttachElement(VisualElement element)
        {
        }
        internal virtual void OnRefreshElement(VisualElement element)
        {
        }
        internal virtual void OnInitialize()
        {
        }
        private protected virtual void OnInitializeView()
        {
        }

        /// <summary>
        /// Rebuilds the content for the NodeItem already bound, without rereading attributes, class
        /// names or the content title, and without releasing the current item. The manipulator
        /// stops context-menu events raised inside the content from propagating to the node view.
        /// </summary>
        internal void BuildNodeElement()
        {
            view.ResetState();
            view.AssignProperty(GetSerializedNode());
            OnSetupElement();
            VisualElement element = CreateElement();
            if (element is object)
            {
                element.AddManipulator(new ContextualMenuManipulator(e => e.StopPropagation()));
                view.contentContainer.Add(element);
            }
        }
        /// <summary>
        /// Disposes any previously bound NodeItem before taking the new one, which this editor
        /// later disposes in EditorOnlyDispose. Rename and title state are reset on each binding. A
        /// FixedTitleNameAttribute localizes its title against the node type's assembly and
        /// disables name editing.
        /// </summary>
        internal void BindNode(NodeItem node)
        {
            view.ResetState();
            EditorOnlyDispose();
            SetSerializedNode(node);
            Id = node.Id;
            // nodeType becomes null when the reference holds no Node. That case selects the
            // fallback class and skips the fixed-title lookup.
            nodeType = (node.ReferenceProperty.managedReferenceValue as Node)?.GetType();
            view.AssignProperty(node);
            SetClassNames(BuildClassList(nodeType).AsReadOnly());
            foreach (var item in GetClassNames())
            {
                view.AddToClassList(item);
                lines.AddToClassList(item);
            }

            // 状態を初期化
            renamable = true;
            fixedTitle = null;
            view.SetLabelFormatter(null);
            if (nodeType is object)
            {
                FixedTitleNameAttribute fixedTitleAttr = Core.AttributeCache.GetAttribute<FixedTitleNameAttribute>(nodeType);
                if (fixedTitleAttr is object)
                {
                    renamable = false;
                    fixedTitle = L10nBridge.Tr(fixedTitleAttr.Title, nodeType.Assembly);
                    view.SetNameEnabled(false);
                    view.SetTitle(fixedTitle);
                }
            }
            Internal.ResizeAttribute sizeAttr = Core.AttributeCache.GetAttribute<Internal.ResizeAttribute>(nodeType);
            if (sizeAttr is object)
            {
                view.SetWidthMode(sizeAttr.Horizontal);
                view.SetHeightMode(sizeAttr.Vertivcal);
            }
            // A configurable width mode forces the node into the collapsed state. Nothing here clears
            // isCollapsed otherwise, so a collapsed state from an earlier binding carries over.
            if (view.GetWidthMode() == ResizeMode.Configurable)
            {
                isCollapsed = true;
            }
            view.EnableInClassList(collapsedClassName, !isCollapsed);

            contentIcon = null;
            contentName = null;

            LookupNodeContent();
            OnSetupElement();
            VisualElement element = CreateElement();
            if (element is object)
            {
                element.AddManipulator(new ContextualMenuManipulator(e => e.StopPropagation()));
                view.contentContainer.Add(element);
            }
            lines.UpdateImage();
        }
        private protected virtual Texture2D GetIconTexture()
        {
            return MemberIcons.IconForTypeOrMember(NodeType);
        }
        /// <summary>
        /// The tooltip is the node type's menu display name, or a localized fallback when the type
        /// is unresolved. The image comes from the overridable GetIconTexture.
        /// </summary>
        internal void ApplyIconTooltip(Image design)
        {
            if (NodeType is object)
            {
                TypeMenuEntry entry = TypeMenuEntry.GetMenuInfo(NodeType);
                design.tooltip = entry.DisplayName;
            }
            else
            {
                design.tooltip = L10n.Tr(StringTable.GetString122());
            }

            design.image = GetIconTexture();
        }
        protected virtual void OnSetupElement()
        {

        }
        /// <summary>
        /// 検索できる<paramref name="searchTypes"/>を取得します。
        /// </summary>
        /// <param name="searchTypes"></param>
        public virtual void GetSearchableTypes(HashSet<Type> searchTypes)
        {
            // An unresolved type adds nothing. Because the set is a HashSet, a type added by
            // several editors is kept once.
            if (NodeType is object)
            {
                searchTypes.Add(NodeType);
            }
        }
        /// <summary>
        /// シリアライズされた<see cref="SerializedProperty"/>が<see cref="OnSetupContents"/>で参照された場合の
        /// 二重フィールド表示を防ぐために使います。
        /// </summary>
        /// <param name="propertyPath"></param>
        protected void AddIgnoreProperty(string propertyPath)
        {
            // The list is never cleared in this class, so any path added here stays excluded for
            // every later build.
            ignoredProperties.Add(propertyPath);
        }
        /// <summary>
        /// Ordinary fields come first, then the component inspector. For example, a field group
        /// that names a single field excludes that field from the ordinary list and shows it
        /// through a headerless NodeComponentElement. A collection group shows a NodeComponentList
        /// instead. With no group field name, only ordinary fields appear.
        /// </summary>
        public virtual VisualElement CreateElement()
        {
            VisualElement element = new VisualElement();

            // componentフィールドとextensionフィールドを自動で割り当てます。
            SerializedProperty componentField = null;
            bool extensionField = false;
            var nodeAttr = FieldGroupInfo.GetFor(NodeType);
            if (nodeAttr.Group is object && !string.IsNullOrEmpty(nodeAttr.Group.FieldName))
            {
                componentField = NodeProperty.FindPropertyRelative(nodeAttr.Group.FieldName);
                extensionField = nodeAttr.IsCollection;
            }
            if (componentField is object)
            {
                // componentフィールドは基本フィールドから除外します。
                ignoredProperties.Add(componentField.propertyPath);
            }

            // 名前以外の基本フィールドを設定します。
            var contents = new NodeContentContainer();
            OnSetupContents(contents);
            contents.BuildFields();
            // Inspector styling classes are applied unless the width mode is Manual.
            if (GetNodeView().GetWidthMode() != ResizeMode.Manual)
            {
                contents?.AddToClassList(InspectorElement.ussClassName);
                contents?.AddToClassList(contentClassName);
            }
            element.Add(contents);
            // 名前以外のフィールドに、NodeComponentのフィールドを追加使用とします。
            if (componentField is object)
            {
                if (extensionField)
                {
                    NodeComponentList inspector = new NodeComponentList(this, componentField);
                    element.Add(inspector);
                }
                else
                {
                    var inspector = new NodeComponentElement(this, null) { showHeader = false };
                    inspector.BindSerializedProperty(componentField);
                    element.Add(inspector);
                }
            }
            return element;
        }
        protected virtual void OnSetupContents(NodeContentContainer container)
        {
            // Passes every path in ignoredProperties, so the component field collected by
            // CreateElement is not drawn twice.
            container.AddPropertyFields(NodeProperty, true, ignoredProperties.ToArray());
        }
        public virtual void OnContextualMenu(ContextualMenuPopulateEvent e)
        {
        }
        /// <summary>
        /// The base editor reports no extra node views; yield break produces an empty sequence.
        /// </summary>
        internal virtual IEnumerable<NodeElement> GetNodeViews()
        {
            yield break;
        }
        internal void SetHighlighted(bool isHighlighted)
        {
            // Nodes not highlighted get half opacity; ResetOpacity clears the inline value so
            // the stylesheet takes over again.
            GetNodeView().style.opacity = isHighlighted ? 1f : 0.5f;
        }
        internal void ResetOpacity()
        {
            GetNodeView().style.opacity = StyleKeyword.Null;
        }
        /// <summary>
        /// Asks the graph editor to delete wires using the node's reference property, then resets
        /// the view and runs OnDeleteNode. Both views stay in the hierarchy until DisposeNode.
        /// </summary>
        internal void RemoveNode()
        {
            graphEditor.DeleteWireFromConnectionProperty(GetSerializedNode().ReferenceProperty);
            view.ResetState();
            OnDeleteNode();
        }
        /// <summary>
        /// OnDestroy runs while the NodeItem is still bound, so overrides can still read
        /// NodeProperty. The item is released afterwards.
        /// </summary>
        internal void DisposeNode()
        {
            view.RemoveFromHierarchy();
            lines.RemoveFromHierarchy();
            OnDestroy();
            EditorOnlyDispose();
        }
        protected virtual void OnDeleteNode()
        {

        }
        protected virtual void OnDestroy()
        {
        }
        /// <summary>
        /// After the first call the reference is null, so later calls do nothing and NodeProperty
        /// can no longer be used.
        /// </summary>
        private void EditorOnlyDispose()
        {
            if (GetSerializedNode() != null)
            {
                GetSerializedNode().Dispose();
                SetSerializedNode(null);
            }
        }

        /// <summary>
        /// Property paths excluded from the default field list; filled by AddIgnoreProperty and
        /// CreateElement.
        /// </summary>
        internal List<string> ignoredProperties = new List<string>();
        /// <summary>
        /// Class names read from the string table. contentClassName marks the content container,
        /// and collapsedClassName is toggled by SetCollapsed and BindNode.
        /// </summary>
        internal static readonly string contentClassName = StringTable.GetString156();
        internal static readonly string collapsedClassName = StringTable.GetString157();
    }
}
