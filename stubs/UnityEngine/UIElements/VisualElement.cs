// Stand-in for Unity's UnityEngine.UIElements.VisualElement and Focusable: the element tree (hierarchy, names, class lists, user data,
// enabled/visible state, inline styles and resolved styles as stored values, layout as set: there is no layout engine), event sending,
// focus, transform, scheduling and panel attach/detach.
using System;
using System.Collections.Generic;
using UnityEngine.UIElements.Experimental;

namespace UnityEngine.UIElements
{
    public enum PickingMode
    {
        Position = 0,
        Ignore = 1
    }

    [Flags]
    public enum UsageHints
    {
        None = 0,
        DynamicTransform = 1,
        GroupTransform = 2,
        MaskContainer = 4,
        DynamicColor = 8
    }

    public enum LanguageDirection
    {
        Inherit,
        LTR,
        RTL
    }

    public abstract class Focusable : CallbackEventHandler
    {
        bool m_Focusable;

        protected Focusable()
        {
            m_Focusable = false;
            tabIndex = 0;
        }

        public virtual bool focusable
        {
            get => m_Focusable;
            set => m_Focusable = value;
        }

        public int tabIndex { get; set; }
        public bool delegatesFocus { get; set; }

        public virtual bool canGrabFocus => focusable;

        public abstract FocusController focusController { get; }

        public virtual void Focus()
        {
            focusController?.Focus(this);
        }

        public virtual void Blur()
        {
            focusController?.Blur(this);
        }
    }

    public interface ITransform
    {
        Vector3 position { get; set; }
        Quaternion rotation { get; set; }
        Vector3 scale { get; set; }
        Matrix4x4 matrix { get; }
    }

    public interface IExperimentalFeatures
    {
        ITransitionAnimations animation { get; }
    }

    public partial class VisualElement : Focusable, ITransform, IExperimentalFeatures, IVisualElementScheduler, IResolvedStyle
    {
        public static readonly string disabledUssClassName = "unity-disabled";

        readonly List<VisualElement> m_Children = new List<VisualElement>();
        readonly List<string> m_ClassList = new List<string>();
        Dictionary<PropertyName, object> m_Properties;
        InlineStyle m_Style;
        Rect m_Layout;
        Vector3 m_Position = Vector3.zero;
        Quaternion m_Rotation = Quaternion.identity;
        Vector3 m_Scale = Vector3.one;
        bool m_EnabledSelf = true;
        string m_Name;
        internal bool m_NeedsFirstGeometry;

        public VisualElement()
        {
            pickingMode = PickingMode.Position;
        }

        // ---------------------------------------------------------------- identity

        public string name
        {
            get => m_Name;
            set => m_Name = value;
        }

        public object userData { get; set; }
        public string tooltip { get; set; }
        public string viewDataKey { get; set; }
        public PickingMode pickingMode { get; set; }
        /// <summary>The element's pseudo-states (checked, hovered …), as set; Unity keeps this internal.</summary>
        public PseudoStates pseudoStates { get; set; }
        public UsageHints usageHints { get; set; }
        public LanguageDirection languageDirection { get; set; }
        public object dataSource { get; set; }

        public override string ToString() => $"{GetType().Name} {name} ({layout.x}, {layout.y}, {layout.width}, {layout.height}) world rect: {worldBound}";

        // ---------------------------------------------------------------- class list

        public IEnumerable<string> GetClasses() => m_ClassList.ToArray();

        public void ClearClassList() => m_ClassList.Clear();

        public void AddToClassList(string className)
        {
            if (string.IsNullOrEmpty(className) || m_ClassList.Contains(className))
                return;
            m_ClassList.Add(className);
        }

        public void RemoveFromClassList(string className)
        {
            m_ClassList.Remove(className);
        }

        public void ToggleInClassList(string className)
        {
            if (ClassListContains(className))
                RemoveFromClassList(className);
            else
                AddToClassList(className);
        }

        public void EnableInClassList(string className, bool enable)
        {
            if (enable)
                AddToClassList(className);
            else
                RemoveFromClassList(className);
        }

        public bool ClassListContains(string cls) => cls != null && m_ClassList.Contains(cls);

        public object FindAncestorUserData()
        {
            for (var p = parent; p != null; p = p.parent)
                if (p.userData != null)
                    return p.userData;
            return null;
        }

        // ---------------------------------------------------------------- properties kept on the element

        public object GetProperty(PropertyName key)
        {
            if (m_Properties != null && m_Properties.TryGetValue(key, out var value))
                return value;
            return null;
        }

        public void SetProperty(PropertyName key, object value)
        {
            m_Properties ??= new Dictionary<PropertyName, object>();
            m_Properties[key] = value;
        }

        public bool HasProperty(PropertyName key) => m_Properties != null && m_Properties.ContainsKey(key);

        // ---------------------------------------------------------------- hierarchy

        public struct Hierarchy
        {
            readonly VisualElement m_Owner;

            internal Hierarchy(VisualElement element) => m_Owner = element;

            public VisualElement parent => m_Owner.m_Parent;
            public int childCount => m_Owner.m_Children.Count;
            public VisualElement this[int key] => m_Owner.m_Children[key];

            public void Add(VisualElement child) => Insert(childCount, child);

            public void Insert(int index, VisualElement child)
            {
                if (child == null)
                    throw new ArgumentException("Cannot insert null child");
                if (child == m_Owner)
                    throw new ArgumentException("Cannot insert element as its own child");
                if (index < 0 || index > childCount)
                    throw new ArgumentOutOfRangeException(nameof(index), "Index out of range: " + index);
                if (child.m_Parent == m_Owner)
                {
                    int old = m_Owner.m_Children.IndexOf(child);
                    m_Owner.m_Children.RemoveAt(old);
                    if (old < index)
                        index--;
                    m_Owner.m_Children.Insert(index, child);
                    return;
                }
                child.RemoveFromHierarchy();
                m_Owner.m_Children.Insert(index, child);
                child.m_Parent = m_Owner;
                child.m_LogicalParent = m_Owner;
                child.SetPanel(m_Owner.m_Panel);
            }

            public void Remove(VisualElement child)
            {
                if (child == null)
                    throw new ArgumentException("Cannot remove null child");
                if (child.m_Parent != m_Owner)
                    throw new ArgumentException("This VisualElement is not my child");
                RemoveAt(m_Owner.m_Children.IndexOf(child));
            }

            public void RemoveAt(int index)
            {
                if (index < 0 || index >= childCount)
                    throw new ArgumentOutOfRangeException(nameof(index), "Index out of range: " + index);
                var child = m_Owner.m_Children[index];
                child.SetPanel(null);
                m_Owner.m_Children.RemoveAt(index);
                child.m_Parent = null;
                child.m_LogicalParent = null;
            }

            public void Clear()
            {
                while (m_Owner.m_Children.Count > 0)
                    RemoveAt(m_Owner.m_Children.Count - 1);
            }

            public int IndexOf(VisualElement element) => m_Owner.m_Children.IndexOf(element);
            public VisualElement ElementAt(int index) => this[index];
            public IEnumerable<VisualElement> Children() => m_Owner.m_Children.ToArray();

            public void Sort(Comparison<VisualElement> comp) => m_Owner.m_Children.Sort(comp);

            public void BringToFront(VisualElement child)
            {
                if (m_Owner.m_Children.Remove(child))
                    m_Owner.m_Children.Add(child);
            }

            public void SendToBack(VisualElement child)
            {
                if (m_Owner.m_Children.Remove(child))
                    m_Owner.m_Children.Insert(0, child);
            }

            public void PlaceBehind(VisualElement child, VisualElement sibling)
            {
                if (m_Owner.m_Children.Remove(child))
                    m_Owner.m_Children.Insert(Math.Max(0, m_Owner.m_Children.IndexOf(sibling)), child);
            }

            public void PlaceInFront(VisualElement child, VisualElement sibling)
            {
                if (m_Owner.m_Children.Remove(child))
                    m_Owner.m_Children.Insert(m_Owner.m_Children.IndexOf(sibling) + 1, child);
            }
        }

        VisualElement m_Parent;

        public Hierarchy hierarchy => new Hierarchy(this);

        VisualElement m_LogicalParent;

        /// <summary>The logical parent: the element Add was called on (its contentContainer holds this one).</summary>
        public VisualElement parent => m_LogicalParent;

        public virtual VisualElement contentContainer => this;

        public int childCount => contentContainer == this ? m_Children.Count : contentContainer?.childCount ?? 0;

        public VisualElement this[int key]
        {
            get
            {
                if (contentContainer == this)
                    return m_Children[key];
                return contentContainer?[key];
            }
        }

        public void Add(VisualElement child)
        {
            if (child == null)
                return;
            var container = contentContainer;
            if (container == null)
                throw new InvalidOperationException("You can't add directly to this VisualElement. Use hierarchy.Add() if you know what you're doing.");
            if (container == this)
                hierarchy.Add(child);
            else
                container.Add(child);
            child.m_LogicalParent = this;
        }

        public void Insert(int index, VisualElement element)
        {
            if (element == null)
                return;
            var container = contentContainer;
            if (container == this)
                hierarchy.Insert(index, element);
            else
                container?.Insert(index, element);
            if (element.m_Parent != null)
                element.m_LogicalParent = this;
        }

        public void Remove(VisualElement element)
        {
            var container = contentContainer;
            if (container == this)
                hierarchy.Remove(element);
            else
                container?.Remove(element);
        }

        public void RemoveAt(int index)
        {
            var container = contentContainer;
            if (container == this)
                hierarchy.RemoveAt(index);
            else
                container?.RemoveAt(index);
        }

        public void Clear()
        {
            var container = contentContainer;
            if (container == this)
                hierarchy.Clear();
            else
                container?.Clear();
        }

        public VisualElement ElementAt(int index) => this[index];

        public int IndexOf(VisualElement element)
        {
            var container = contentContainer;
            if (container == this)
                return m_Children.IndexOf(element);
            return container?.IndexOf(element) ?? -1;
        }

        public IEnumerable<VisualElement> Children()
        {
            var container = contentContainer;
            if (container == this)
                return m_Children.ToArray();
            return container?.Children() ?? Array.Empty<VisualElement>();
        }

        public void Sort(Comparison<VisualElement> comp)
        {
            var container = contentContainer;
            if (container == this)
                hierarchy.Sort(comp);
            else
                container?.Sort(comp);
        }

        public void RemoveFromHierarchy()
        {
            m_Parent?.hierarchy.Remove(this);
        }

        public void BringToFront() => m_Parent?.hierarchy.BringToFront(this);
        public void SendToBack() => m_Parent?.hierarchy.SendToBack(this);

        public void PlaceBehind(VisualElement sibling)
        {
            if (sibling == null || sibling.m_Parent != m_Parent || m_Parent == null)
                throw new ArgumentException("Cannot reorder an element relative to an element that is not its sibling");
            m_Parent.hierarchy.PlaceBehind(this, sibling);
        }

        public void PlaceInFront(VisualElement sibling)
        {
            if (sibling == null || sibling.m_Parent != m_Parent || m_Parent == null)
                throw new ArgumentException("Cannot reorder an element relative to an element that is not its sibling");
            m_Parent.hierarchy.PlaceInFront(this, sibling);
        }

        /// <summary>Whether <paramref name="child"/> is this element or one of its descendants.</summary>
        public bool Contains(VisualElement child)
        {
            for (var e = child; e != null; e = e.m_Parent)
                if (e == this)
                    return true;
            return false;
        }

        public VisualElement FindCommonAncestor(VisualElement other)
        {
            if (other == null)
                throw new ArgumentNullException(nameof(other));
            for (var a = this; a != null; a = a.m_Parent)
                if (a.Contains(other))
                    return a;
            return null;
        }

        public T GetFirstOfType<T>() where T : class
        {
            if (this is T self)
                return self;
            return GetFirstAncestorOfType<T>();
        }

        public T GetFirstAncestorOfType<T>() where T : class
        {
            for (var a = m_Parent; a != null; a = a.m_Parent)
                if (a is T t)
                    return t;
            return null;
        }

        internal List<VisualElement> HierarchyChildren => m_Children;

        // ---------------------------------------------------------------- panel

        IPanel m_Panel;

        public IPanel panel => m_Panel;

        public override FocusController focusController => m_Panel?.focusController;

        internal void SetPanel(IPanel newPanel)
        {
            if (m_Panel == newPanel)
                return;
            var old = m_Panel;
            if (old != null)
                SendPanelEventRecursive(old, newPanel, detach: true);
            AssignPanelRecursive(newPanel);
            if (newPanel != null)
                SendPanelEventRecursive(old, newPanel, detach: false);
        }

        void AssignPanelRecursive(IPanel newPanel)
        {
            if (m_Panel is Panel oldPanel)
                oldPanel.OnElementLeaving(this);
            m_Panel = newPanel;
            if (newPanel is Panel p)
                p.OnElementEntering(this);
            foreach (var c in m_Children.ToArray())
                c.AssignPanelRecursive(newPanel);
        }

        void SendPanelEventRecursive(IPanel origin, IPanel destination, bool detach)
        {
            if (detach)
            {
                using (var e = DetachFromPanelEvent.GetPooled(origin, destination))
                {
                    e.target = this;
                    SendEvent(e);
                }
            }
            else
            {
                using (var e = AttachToPanelEvent.GetPooled(origin, destination))
                {
                    e.target = this;
                    SendEvent(e);
                }
            }
            foreach (var c in m_Children.ToArray())
                c.SendPanelEventRecursive(origin, destination, detach);
        }

        // ---------------------------------------------------------------- events

        public override void SendEvent(EventBase e)
        {
            if (e == null)
                return;
            EventDispatcher.Dispatch(e, this);
        }

        // ---------------------------------------------------------------- enabled / visible

        public bool enabledSelf => m_EnabledSelf;

        public bool enabledInHierarchy
        {
            get
            {
                for (var e = this; e != null; e = e.m_Parent)
                    if (!e.m_EnabledSelf)
                        return false;
                return true;
            }
        }

        /// <summary>
        /// Only this element's class list changes here: pseudoStates gets no Disabled flag and
        /// descendants get no disabled class. Unity also marks the element and its children as
        /// disabled.
        /// </summary>
        public void SetEnabled(bool value)
        {
            if (m_EnabledSelf == value)
                return;
            m_EnabledSelf = value;
            EnableInClassList(disabledUssClassName, !value);
        }

        public bool visible
        {
            get => resolvedStyle.visibility == Visibility.Visible;
            set => style.visibility = value ? Visibility.Visible : Visibility.Hidden;
        }

        public override bool canGrabFocus
        {
            get
            {
                if (!focusable || m_Panel == null || !enabledInHierarchy)
                    return false;
                for (var e = this; e != null; e = e.m_Parent)
                    if (e.resolvedStyle.display == DisplayStyle.None)
                        return false;
                return visible;
            }
        }

        // ---------------------------------------------------------------- style

        public IStyle style => m_Style ??= new InlineStyle(this);

        internal InlineStyle inlineStyle => m_Style;

        public IResolvedStyle resolvedStyle => this;

        public ICustomStyle customStyle => m_CustomStyle ??= new CustomStyle();
        CustomStyle m_CustomStyle;

        public VisualElementStyleSheetSet styleSheets => new VisualElementStyleSheetSet(this);
        internal List<StyleSheet> m_StyleSheets;

        public bool disablePlayModeTint { get; set; }

        // ---------------------------------------------------------------- layout (as set) and transform

        /// <summary>The element's box in its parent's space. There is no layout engine: it is what was set (a host or test sets it).</summary>
        public Rect layout
        {
            get => m_Layout;
            set
            {
                if (m_Layout == value)
                    return;
                var old = m_Layout;
                m_Layout = value;
                if (m_Panel != null)
                {
                    m_NeedsFirstGeometry = false;
                    using (var e = GeometryChangedEvent.GetPooled(old, value))
                    {
                        e.target = this;
                        SendEvent(e);
                    }
                }
            }
        }

        public Rect contentRect
        {
            get
            {
                var s = resolvedStyle;
                return new Rect(s.paddingLeft + s.borderLeftWidth, s.paddingTop + s.borderTopWidth,
                    Math.Max(0f, m_Layout.width - s.paddingLeft - s.paddingRight - s.borderLeftWidth - s.borderRightWidth),
                    Math.Max(0f, m_Layout.height - s.paddingTop - s.paddingBottom - s.borderTopWidth - s.borderBottomWidth));
            }
        }

        public Rect paddingRect
        {
            get
            {
                var s = resolvedStyle;
                return new Rect(s.borderLeftWidth, s.borderTopWidth,
                    Math.Max(0f, m_Layout.width - s.borderLeftWidth - s.borderRightWidth),
                    Math.Max(0f, m_Layout.height - s.borderTopWidth - s.borderBottomWidth));
            }
        }

        public ITransform transform => this;

        Vector3 ITransform.position
        {
            get => m_Position;
            set => m_Position = value;
        }

        Quaternion ITransform.rotation
        {
            get => m_Rotation;
            set => m_Rotation = value;
        }

        Vector3 ITransform.scale
        {
            get => m_Scale;
            set => m_Scale = value;
        }

        Matrix4x4 ITransform.matrix => Matrix4x4.TRS(m_Position, m_Rotation, m_Scale);

        /// <summary>Maps a point of this element's space to its parent's space (translation and scale about the top-left corner).</summary>
        internal Vector2 LocalToParent(Vector2 p) =>
            new Vector2(m_Layout.x + m_Position.x + p.x * m_Scale.x, m_Layout.y + m_Position.y + p.y * m_Scale.y);

        internal Vector2 ParentToLocal(Vector2 p) =>
            new Vector2((p.x - m_Layout.x - m_Position.x) / (m_Scale.x == 0 ? 1 : m_Scale.x),
                (p.y - m_Layout.y - m_Position.y) / (m_Scale.y == 0 ? 1 : m_Scale.y));

        /// <summary>
        /// The transform's rotation is never applied on this path, so worldBound and worldTransform
        /// (which uses an identity rotation) ignore it. Unity's world transform includes rotation.
        /// </summary>
        internal Vector2 LocalToWorldPoint(Vector2 p)
        {
            for (var e = this; e != null; e = e.m_Parent)
                p = e.LocalToParent(p);
            return p;
        }

        internal Vector2 WorldToLocalPoint(Vector2 p)
        {
            var chain = new List<VisualElement>();
            for (var e = this; e != null; e = e.m_Parent)
                chain.Add(e);
            for (int i = chain.Count - 1; i >= 0; i--)
                p = chain[i].ParentToLocal(p);
            return p;
        }

        internal Vector2 WorldScale()
        {
            var s = Vector2.one;
            for (var e = this; e != null; e = e.m_Parent)
                s = new Vector2(s.x * e.m_Scale.x, s.y * e.m_Scale.y);
            return s;
        }

        public Rect worldBound
        {
            get
            {
                var min = LocalToWorldPoint(Vector2.zero);
                var max = LocalToWorldPoint(new Vector2(m_Layout.width, m_Layout.height));
                return Rect.MinMaxRect(Math.Min(min.x, max.x), Math.Min(min.y, max.y), Math.Max(min.x, max.x), Math.Max(min.y, max.y));
            }
        }

        public Rect localBound
        {
            get
            {
                var min = LocalToParent(Vector2.zero);
                var max = LocalToParent(new Vector2(m_Layout.width, m_Layout.height));
                return Rect.MinMaxRect(Math.Min(min.x, max.x), Math.Min(min.y, max.y), Math.Max(min.x, max.x), Math.Max(min.y, max.y));
            }
        }

        public Matrix4x4 worldTransform
        {
            get
            {
                var origin = LocalToWorldPoint(Vector2.zero);
                var s = WorldScale();
                return Matrix4x4.TRS(new Vector3(origin.x, origin.y, 0), Quaternion.identity, new Vector3(s.x, s.y, 1));
            }
        }

        public virtual bool ContainsPoint(Vector2 localPoint) =>
            localPoint.x >= 0 && localPoint.y >= 0 && localPoint.x <= m_Layout.width && localPoint.y <= m_Layout.height;

        public virtual bool Overlaps(Rect rectangle) => new Rect(0, 0, m_Layout.width, m_Layout.height).Overlaps(rectangle, true);

        // ---------------------------------------------------------------- repaint

        public Action<MeshGenerationContext> generateVisualContent { get; set; }

        internal bool m_RepaintPending;

        /// <summary>Asks for a repaint: the panel calls generateVisualContent on its next tick.</summary>
        public void MarkDirtyRepaint()
        {
            m_RepaintPending = true;
        }

        // ---------------------------------------------------------------- scheduling

        public IVisualElementScheduler schedule => this;

        IVisualElementScheduledItem IVisualElementScheduler.Execute(Action<TimerState> timerUpdateEvent) =>
            Scheduler.Schedule(this, timerUpdateEvent);

        IVisualElementScheduledItem IVisualElementScheduler.Execute(Action updateEvent) =>
            Scheduler.Schedule(this, updateEvent == null ? null : new Action<TimerState>(_ => updateEvent()));

        // ---------------------------------------------------------------- experimental

        public IExperimentalFeatures experimental => this;

        ITransitionAnimations IExperimentalFeatures.animation => m_Animations ??= new TransitionAnimations(this);
        TransitionAnimations m_Animations;

        // ---------------------------------------------------------------- bindings (data binding ids)

        Dictionary<BindingId, Binding> m_Bindings;

        public void SetBinding(BindingId bindingId, Binding binding)
        {
            m_Bindings ??= new Dictionary<BindingId, Binding>();
            if (binding == null)
                m_Bindings.Remove(bindingId);
            else
                m_Bindings[bindingId] = binding;
        }

        public Binding GetBinding(BindingId bindingId)
        {
            if (m_Bindings != null && m_Bindings.TryGetValue(bindingId, out var b))
                return b;
            return null;
        }

        public void ClearBinding(BindingId bindingId) => m_Bindings?.Remove(bindingId);
        public void ClearBindings() => m_Bindings?.Clear();
    }

    [Flags]
    public enum PseudoStates
    {
        Active = 1 << 0,
        Hover = 1 << 1,
        Checked = 1 << 3,
        Disabled = 1 << 5,
        Focus = 1 << 6,
        Root = 1 << 7,
    }
}
