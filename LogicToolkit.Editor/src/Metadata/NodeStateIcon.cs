/*
 * Shows a state icon over a graph node and highlights it while the node's referenced object
 * reports itself active. The icon is absolutely positioned and resized to the node's layout
 * whenever the canvas view or the node's geometry changes. Attaching to a panel subscribes to
 * those events and to the object's bool notifications. Detaching undoes every subscription. A play
 * mode change re-reads the object, so the subscription follows whatever instance the serialized
 * node holds at that time.
 */
namespace Metadata
{
    using System.Collections.Generic;
    using App.Blackboard.Data;
    using Controls;
    using Localization;
    using LogicToolkit.Editors;
    using PropertyDrawers;
    using Reflection;
    using UnityEditor;
    using UnityEngine;
    using UnityEngine.UIElements;

    internal partial class NodeStateIcon : VisualElement
    {
        public static readonly string ussClassName = StringTable.GetString184();
        public static readonly string ImageClassName = ussClassName + StringTable.GetString55();

        GraphCanvas m_Canvas;
        NodeEditor m_NodeEditor;
        Internal.IActivatable cacheAssetReference;
        Image previmage;
        ColorAnimator m_ColorAnimator;

        internal NodeStateIcon(GraphCanvas _canvas, NodeEditor _nodeEditor)
        {
            AddToClassList(ussClassName);
            m_Canvas = _canvas;
            m_NodeEditor = _nodeEditor;
            // The element is moved on every view change, so a dynamic transform hint is set for
            // frequent repositioning.
            usageHints = UsageHints.DynamicTransform;
            style.position = Position.Absolute;
            previmage = new Image() { scaleMode = ScaleMode.ScaleToFit };
            previmage.AddToClassList(ImageClassName);
            previmage.StretchToParentSize();
            Add(previmage);
            RegisterCallback<AttachToPanelEvent>(OnAttachToPanel);
            // This is the DetachFromPanelEvent overload of OnAttachToPanel, which does the
            // teardown.
            RegisterCallback<DetachFromPanelEvent>(OnAttachToPanel);
            this.AddManipulator(new PlayModeListener(UpdateActive));
            m_ColorAnimator = new ColorAnimator(this);
            m_ColorAnimator.AddTarget(new TintColorBinding(previmage));
        }
        public void UpdateImage()
        {
            m_NodeEditor.ApplyIconTooltip(previmage);
        }
        void OnAttachToPanel(AttachToPanelEvent _evt)
        {
            m_Canvas.ViewChanged += OnViewChanged;
            m_NodeEditor.GetNodeView().RegisterCallback<GeometryChangedEvent>(OnGeometryChanged);
            UpdateCache();
        }
        void OnAttachToPanel(DetachFromPanelEvent _evt)
        {
            ClearCache();
            m_Canvas.ViewChanged -= OnViewChanged;
            m_NodeEditor.GetNodeView().UnregisterCallback<GeometryChangedEvent>(OnGeometryChanged);
        }

        void OnViewChanged()
        {
            UpdateGeometry();
        }

        void OnGeometryChanged(GeometryChangedEvent _evt)
        {
            UpdateGeometry();
        }

        void UpdateActive(PlayModeStateChange playModeStateChange)
        {
            UpdateCache();
        }

        /// <summary>
        /// Clearing first drops any earlier subscription, so repeated calls from attach and play
        /// mode changes never leave duplicate listeners. If the editor is null, or the managed
        /// reference is not an IActivatable, no subscription is made.
        /// </summary>
        void UpdateCache()
        {
            ClearCache();
            cacheAssetReference = m_NodeEditor?.GetSerializedNode().ReferenceProperty.managedReferenceValue as Internal.IActivatable;
            if (cacheAssetReference != null)
            {
                BoolListenerRegistry.SubscribeToBools(cacheAssetReference, Change);
                Active(cacheAssetReference.IsActive);
            }
        }

        void ClearCache()
        {
            if (cacheAssetReference != null)
            {
                BoolListenerRegistry.UnsubscribeFromBools(cacheAssetReference, Change);
                cacheAssetReference = null;
            }
        }

        /// <summary>
        /// Applies at most the last two values, oldest first, so the final value decides the
        /// highlight. Five values apply indices 3 and 4, one value applies index 0, and an empty
        /// list changes nothing.
        /// </summary>
        void Change(List<bool> vs)
        {
            int startIndex = Mathf.Max(vs.Count - 2, 0);
            for (int i = startIndex; i < vs.Count; i++)
            {
                Active(vs[i]);
            }
        }
        void Active(bool _b) 
        {
            m_ColorAnimator.SetHighlighted(_b);
        }

        /// <summary>
        /// The node view's layout is converted by the canvas into a screen rect, and the icon takes
        /// on its position and size.
        /// </summary>
        void UpdateGeometry()
        {
            if (m_Canvas == null) return;

            Rect boundingRect = m_NodeEditor.GetNodeView().layout;

            Rect layout = m_Canvas.ContentRectToScreen(boundingRect);

            style.left = layout.xMin;
            style.top = layout.yMin;
            style.width = layout.width;
            style.height = layout.height;
        }
    }
}
