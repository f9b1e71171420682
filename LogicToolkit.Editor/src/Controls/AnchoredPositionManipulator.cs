/*
 * Places the manipulated element (target) so that a chosen point of it sits on a chosen point of
 * another element's rectangle (Anchor), and keeps it there as layouts change. On attach it
 * registers GeometryChangedEvent on every element from Anchor and from target up to, but not
 * including, their common ancestor. A change anywhere along either chain recomputes the position.
 * A recompute converts Anchor's rect into target's parent space, picks a point from
 * TargetAlignment, and subtracts part of target's resolved size according to SelfAlignment. It
 * then writes style.left/top and notifies listeners. On detach or removal the cached chain is
 * unsubscribed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

namespace Controls
{
    internal class AnchoredPositionManipulator : Manipulator
    {
        /// <summary>
        /// Point of the manipulated element that is placed on the anchor point; top and left
        /// alignments subtract nothing from the position.
        /// </summary>
        public readonly SpriteAlignment SelfAlignment;
        public readonly VisualElement   Anchor;
        /// <summary>
        /// Point of Anchor's rectangle that the manipulated element is aligned to.
        /// </summary>
        public readonly SpriteAlignment TargetAlignment;
        
        /// <summary>
        /// Replaces the position of Anchor's layout rect before conversion, so it is read in
        /// Anchor's own local space; the default (0,0) starts the rect at Anchor's local origin.
        /// </summary>
        public readonly Vector2 Offset;

        /// <summary>
        /// Raised only after a position has actually been written, not when the anchor size is
        /// still NaN.
        /// </summary>
        Action onValidLayout;

        /// <summary>
        /// Every element that got a GeometryChanged callback from both chains, kept so the exact
        /// same set can be unregistered later.
        /// </summary>
        List<VisualElement> m_TargetHierarchyCache;

        public void AddPositionChangedListener(Action value)
        {
            onValidLayout += value;
        }

        public void RemovePositionChangedListener(Action value)
        {
            onValidLayout -= value;
        }

        public AnchoredPositionManipulator(SpriteAlignment spriteAlignment, VisualElement target, SpriteAlignment targetSpriteAlignment, Vector2 offset = default)
        {
            SelfAlignment = spriteAlignment;
            Anchor = target;
            TargetAlignment = targetSpriteAlignment;
            Offset = offset;
        }
        
        /// <summary>
        /// An element already in a panel gets no AttachToPanelEvent, so it subscribes and positions
        /// right away.
        /// </summary>
        protected override void RegisterCallbacksOnTarget()
        {
            target.RegisterCallback<AttachToPanelEvent>(OnAttachToPanel);
            target.RegisterCallback<DetachFromPanelEvent>(OnDetachToPanel);

            if (target.panel != null)
            {
                OnAttachToPanel();
                OnTargetLayoutChanged();
            }
        }


        protected override void UnregisterCallbacksFromTarget()
        {
            target.UnregisterCallback<AttachToPanelEvent>(OnAttachToPanel);
            target.UnregisterCallback<DetachFromPanelEvent>(OnDetachToPanel);
            UnregisterPanelParentLayoutCallbacks();
        }
        
        void OnAttachToPanel(AttachToPanelEvent evt)
        {
            OnAttachToPanel();
            OnTargetLayoutChanged();
        }
        
        void OnDetachToPanel(DetachFromPanelEvent evt)
        {
            UnregisterPanelParentLayoutCallbacks();
        }
        
        /// <summary>
        /// Clears any earlier subscriptions first, so attaching again does not register callbacks
        /// twice. When the ancestor is target itself, or there is none, it only logs and subscribes
        /// nothing.
        /// </summary>
        void OnAttachToPanel()
        {
            UnregisterPanelParentLayoutCallbacks();
            
            var referenceAncestor = Anchor.FindCommonAncestor(target);
            
            if (referenceAncestor == target)
            {
                Debug.Log("Target and manipulated element are the same element");
            }
            else if (referenceAncestor == null)
            {
                Debug.Log("Target and manipulated element do not share a common ancestor");
            }
            else
            {
                if (m_TargetHierarchyCache == null) m_TargetHierarchyCache = new List<VisualElement>();

                var referenceElement = Anchor;

                // Climbs from Anchor up to the common ancestor, excluding the ancestor. If Anchor
                // itself is the ancestor, nothing is added here.
                while (referenceElement != referenceAncestor)
                {
                    m_TargetHierarchyCache.Add(referenceElement);
                    referenceElement.RegisterCallback<GeometryChangedEvent>(OnTargetLayoutChanged, TrickleDown.NoTrickleDown);
                    referenceElement = referenceElement.hierarchy.parent;
                }
                
                // The target chain is watched too, because target's own size feeds the
                // SelfAlignment offset and its parent space is the output space.
                referenceElement = target;
                while (referenceElement != referenceAncestor)
                {
                    m_TargetHierarchyCache.Add(referenceElement);
                    referenceElement.RegisterCallback<GeometryChangedEvent>(OnTargetLayoutChanged, TrickleDown.NoTrickleDown);
                    
                    referenceElement = referenceElement.hierarchy.parent;
                }
            }
        }
        
        void UnregisterPanelParentLayoutCallbacks()
        {
            if (m_TargetHierarchyCache == null || m_TargetHierarchyCache.Count == 0)
                return;
            
            foreach (var element in m_TargetHierarchyCache)
            {
                element.UnregisterCallback<GeometryChangedEvent>(OnTargetLayoutChanged);
            }
                
            m_TargetHierarchyCache.Clear();
        }

        void OnTargetLayoutChanged(GeometryChangedEvent evt)
        {
            OnTargetLayoutChanged();
        }
        
        /// <summary>
        /// Example: the converted anchor rect is x=50, y=30, w=100, h=20 with TargetAlignment
        /// BottomLeft, giving x=50 and y=yMax=50. With SelfAlignment Center and a 40x10 target, the
        /// result is left=50-20=30 and top=50-5=45.
        /// </summary>
        void OnTargetLayoutChanged()
        {
            var manipulatedBoundsOrLayout = Anchor.layout;

            manipulatedBoundsOrLayout.position = Offset;
            
            // Before the first layout pass the size is NaN, so it returns without moving the
            // element or raising the listener.
            if (float.IsNaN(manipulatedBoundsOrLayout.width) || float.IsNaN(manipulatedBoundsOrLayout.height))
                return;

            // The position of element is stored in its parent space and not in the space of element. Logically, element transform is what is changed and not its parent.
            manipulatedBoundsOrLayout = Anchor.ChangeCoordinatesTo(target.hierarchy.parent, manipulatedBoundsOrLayout);

            var position = Vector2.zero;

            // Any other alignment value, such as Custom, leaves y at 0. The same holds for x
            // below.
            switch (TargetAlignment)
            {
                case SpriteAlignment.TopLeft:
                case SpriteAlignment.TopCenter:
                case SpriteAlignment.TopRight:
                    position.y = manipulatedBoundsOrLayout.y;
                    break;

                case SpriteAlignment.Center:
                case SpriteAlignment.LeftCenter:
                case SpriteAlignment.RightCenter:
                    position.y = manipulatedBoundsOrLayout.center.y;
                    break;

                case SpriteAlignment.BottomLeft:
                case SpriteAlignment.BottomCenter:
                case SpriteAlignment.BottomRight:
                    position.y = manipulatedBoundsOrLayout.yMax;
                    break;
            }

            // A NaN axis in target's resolved size skips only that axis's self-alignment
            // subtraction.
            var manipulatedSize = new Vector2(target.resolvedStyle.width, target.resolvedStyle.height);

            if (!float.IsNaN(manipulatedSize.y))
            {
                switch (SelfAlignment)
                {
                    case SpriteAlignment.Center:
                    case SpriteAlignment.LeftCenter:
                    case SpriteAlignment.RightCenter:
                        position.y -= manipulatedSize.y * 0.5f;
                        break;

                    case SpriteAlignment.BottomLeft:
                    case SpriteAlignment.BottomCenter:
                    case SpriteAlignment.BottomRight:
                        position.y -= manipulatedSize.y;
                        break;
                }
            }

            switch (TargetAlignment)
            {
                case SpriteAlignment.TopCenter:
                case SpriteAlignment.Center:
                case SpriteAlignment.BottomCenter:
                    position.x = manipulatedBoundsOrLayout.center.x;
                    break;

                case SpriteAlignment.TopRight:
                case SpriteAlignment.RightCenter:
                case SpriteAlignment.BottomRight:
                    position.x = manipulatedBoundsOrLayout.xMax;
                    break;
                
                case SpriteAlignment.TopLeft:
                case SpriteAlignment.LeftCenter:
                case SpriteAlignment.BottomLeft:
                    position.x = manipulatedBoundsOrLayout.x;
                    break;
            }

            if (!float.IsNaN(manipulatedSize.x))
            {
                switch (SelfAlignment)
                {
                    case SpriteAlignment.TopCenter:
                    case SpriteAlignment.Center:
                    case SpriteAlignment.BottomCenter:
                        position.x -= manipulatedSize.x * 0.5f;
                        break;

                    case SpriteAlignment.TopRight:
                    case SpriteAlignment.RightCenter:
                    case SpriteAlignment.BottomRight:
                        position.x -= manipulatedSize.x;
                        break;
                }
            }

            // These values are in target's parent space, which is why the anchor rect was
            // converted to target.hierarchy.parent.
            target.style.left = position.x;
            target.style.top  = position.y;

            onValidLayout?.Invoke();
        }
    }
}
