/*
 * Shows a comment panel attached to a graph node. The panel has a text field, a row of toggles,
 * and a pin toggle bound to the node record. Pointer events on the node and on the panel set
 * shared flags and show or hide parts of the panel. UpdateState reads those flags and, when they
 * call for it, scales the panel up against the canvas zoom so it stays readable. The pin toggle's
 * value decides whether the content is shown at all. It also decides whether the pin toggle sits
 * in the toggle row or alone in the container.
 */
using Controls;

using Localization;

using LogicToolkit.Nodes;

using UnityEditor;

using UnityEngine;
using UnityEngine.UIElements;

namespace Metadata
{
    class CommentPanel : VisualElement
    {
        /// <summary>
        /// Pending delayed hide of the pin toggle, or null when none is pending. It is paused and
        /// cleared whenever the pointer returns before the delay ends.
        /// </summary>
        IVisualElementScheduledItem m_highlightScheduledItem;
        /// <summary>
        /// False while the pointer is over the node and true otherwise. It is one of the conditions
        /// that enlarge the panel and that keep the unpinned toggle visible.
        /// </summary>
        bool m_ReadOnly = true;
        bool m_Focused = false;
        bool m_Editing = false;

        NodeElement m_Node;

        VisualElement m_Container;
        Toggle m_Expander;
        VisualElement m_Content;
        TextField m_Label;
        VisualElement m_Toggles;
        Toggle m_Animator;

        /// <summary>
        /// Reads and writes the bound pin toggle, so setting it runs OnAnimationChanged_Animator
        /// just as a click would.
        /// </summary>
        public bool Pinned
        {
            get => m_Animator.value;
            set => m_Animator.value = value;
        }

        public CommentPanel(NodeElement node) : base()
        {
            m_ReadOnly = true;
            m_Focused = false;
            m_Editing = false;

            m_Node = node;
            pickingMode = PickingMode.Position;

            usageHints = UsageHints.GroupTransform;

            // The panel itself is absolute and zero-sized, so it takes no layout space; its
            // children are drawn from its origin.
            style.position = Position.Absolute;
            style.width = 0;
            style.height = 0;

            #region Highlight
            // Anchored at left 0 and bottom 0, so the container grows upward from the panel's
            // origin as the content gets taller.
            m_Container = new VisualElement() { style = { position = Position.Absolute, left = 0, bottom = 0 } };
            m_Container.RegisterCallback<MouseOverEvent>(OnMouseOver);
            m_Container.RegisterCallback<MouseOutEvent>(OnMouseOut);
            hierarchy.Add(m_Container);
            #endregion

            #region Content
            m_Content = new VisualElement();
            m_Content.AddToClassList(StringTable.GetString190());
            m_Content.RegisterCallback<FocusInEvent>(OnFocusIn_Content);
            m_Content.RegisterCallback<FocusOutEvent>(OnFocusOut_Content);
            m_Container.Add(m_Content);
            #endregion

            #region Toggles
            // Hidden until the pointer is over a pinned panel.
            m_Toggles = new VisualElement() { style = { display = DisplayStyle.None } };
            m_Toggles.AddToClassList(StringTable.GetString191());
            m_Content.Add(m_Toggles);

            Toggle toggleBypassed = new Toggle() { bindingPath = Internal.NodeRecord.CategoryKey(), tooltip = L10n.Tr(StringTable.GetString192()) };
            m_Expander = toggleBypassed;
            m_Expander.AddToClassList(StringTable.GetString193());
            m_Expander.RegisterValueChangedCallback(OnBypass_ExpanderValueChanged);
            m_Toggles.Add(m_Expander);
            #endregion

            #region Label
            m_Label = new TextField() { bindingPath = Internal.NodeRecord.ColorKey(), multiline = true, pickingMode = PickingMode.Position };
            m_Label.AddToClassList(StringTable.GetString194());
            // Both select-all options are turned off, so clicking into a multiline comment keeps
            // the caret where it was placed instead of selecting the whole text.
            m_Label.selectAllOnFocus = false;
            m_Label.selectAllOnMouseUp = false;
            m_Content.Add(m_Label);

            // The content's size feeds the canvas bounds, so every resize asks the canvas to
            // recompute them.
            m_Content.RegisterCallback<GeometryChangedEvent>(OnGeometryChanged_Content);
            #endregion

            #region Animator
            Toggle toggleAnimator = new Toggle() { bindingPath = Internal.NodeRecord.CommentKey() };
            m_Animator = toggleAnimator;
            m_Animator.AddToClassList(StringTable.GetString195());
            m_Animator.RegisterValueChangedCallback(OnAnimationChanged_Animator);
            m_Container.Add(m_Animator);
            #endregion

            // These handlers listen on the node, not on the panel, so hovering anywhere on the
            // node reveals the pin toggle.
            node.RegisterCallback<MouseOverEvent>(OnMouseOver_Animator);
            node.RegisterCallback<MouseOutEvent>(OnMouseOut_Animator);

            this.RegisterCallback<AttachToPanelEvent>(OnAttach);
            this.RegisterCallback<DetachFromPanelEvent>(OnDetach);

            this.AddManipulator(new AnchoredPositionManipulator(SpriteAlignment.TopLeft, m_Node, SpriteAlignment.TopLeft, default));
        }

        void OnAttach(AttachToPanelEvent evt)
        {
            // The handler is removed before it is added, so that a second attach without a detach
            // does not register UpdateState twice.
            m_Node.Canvas.RemoveScaleChangedHandler(UpdateState);
            m_Node.Canvas.AddScaleChangedHandler(UpdateState);
        }

        void OnDetach(DetachFromPanelEvent evt)
        {
            m_Node.Canvas.RemoveScaleChangedHandler(UpdateState);
        }

        void OnFocusIn_Content(FocusInEvent evt)
        {
            m_Focused = true;
            UpdateState();
        }

        void OnFocusOut_Content(FocusOutEvent evt)
        {
            m_Focused = false;
            UpdateState();
        }

        public bool IsActive
        {
            get => m_Editing;
            set
            {
                if (m_Editing != value)
                {
                    m_Editing = value;
                    UpdateState();
                }
            }
        }

        void UpdateState()
        {
            // The panel is enlarged only while not editing, and only when the expander is on, the
            // pointer is over the node, or the content has focus.
            bool scaled = !m_Editing && (m_Expander.value || !m_ReadOnly || m_Focused);
            if (scaled)
            {
                // The canvas x scale is clamped to at most 1, so the panel is only ever enlarged.
                // At zoom 0.5 the factor is 1 / 0.5 = 2. At zoom 2 it clamps to 1 and the factor
                // stays 1.
                float widthOffset = Mathf.Clamp01(m_Node.Canvas.GetScale().x);
                transform.scale = Vector3.one * (1 / widthOffset);
            }
            else
            {
                transform.scale = Vector3.one;
            }
        }

        void OnMouseOver(MouseOverEvent e)
        {
            // The toggle row appears on hover only for a pinned panel. Hovering also cancels any
            // pending hide of the pin toggle.
            if (m_Animator.value == true)
            {
                m_Toggles.style.display = DisplayStyle.Flex;
                if (m_highlightScheduledItem != null)
                {
                    m_highlightScheduledItem.Pause();
                    m_highlightScheduledItem = null;
                }
            }
        }

        void OnMouseOut(MouseOutEvent e)
        {
            if (m_Animator.value == true)
            {
                m_Toggles.style.display = DisplayStyle.None;
            }
        }

        void OnBypass_ExpanderValueChanged(ChangeEvent<bool> evt)
        {
            UpdateState();
        }

        void OnGeometryChanged_Content(GeometryChangedEvent evt)
        {
            m_Node.Canvas.ScheduleBoundsUpdate();
        }

        /// <summary>
        /// When pinned, the content is shown and the pin toggle moves to the front of the toggle
        /// row. When unpinned, the content and the row are hidden, and the toggle moves back into
        /// the container. It stays visible only while the pointer is over the node.
        /// </summary>
        void OnAnimationChanged_Animator(ChangeEvent<bool> evt)
        {
            if (evt.newValue)
            {
                m_Content.style.display = DisplayStyle.Flex;
                m_Animator.style.display = DisplayStyle.Flex;
                m_Animator.tooltip = L10n.Tr(StringTable.GetString196());
                // The parent check keeps a repeated value change from re-inserting an element that
                // is already in place.
                if (m_Animator.parent != m_Toggles)
                {
                    m_Toggles.Insert(0, m_Animator);
                }
            }
            else
            {
                m_Content.style.display = DisplayStyle.None;
                if (m_Animator.parent != m_Container)
                {
                    m_Container.Add(m_Animator);
                }
                m_Animator.tooltip = L10n.Tr(StringTable.GetString197());
                if (!m_ReadOnly)
                {
                    m_Animator.style.display = DisplayStyle.Flex;
                }
                else
                {
                    m_Animator.style.display = DisplayStyle.None;
                }
                m_Toggles.style.display = DisplayStyle.None;
            }
        }

        /// <summary>
        /// A pending hide is cancelled before showing the toggle, so a quick out-and-back-in does
        /// not hide it right after it reappears.
        /// </summary>
        void OnMouseOver_Animator(MouseOverEvent e)
        {
            if (!m_Animator.value)
            {
                if (m_highlightScheduledItem != null)
                {
                    m_highlightScheduledItem.Pause();
                    m_highlightScheduledItem = null;
                }
                m_Animator.style.display = DisplayStyle.Flex;
            }
            m_ReadOnly = false;
            UpdateState();
        }

        void OnMouseOut_Animator(MouseOutEvent e)
        {
            if (!m_Animator.value)
            {
                // The unpinned toggle stays visible for 300 ms after the pointer leaves the node,
                // and then Callback hides it.
                m_highlightScheduledItem = m_Animator.schedule.Execute(Callback).StartingIn(300);
            }
            m_ReadOnly = true;
            UpdateState();
        }

        void Callback()
        {
            m_Animator.style.display = DisplayStyle.None;
        }
    }
}
