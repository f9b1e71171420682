/*
 * Lets the user drag a rectangle over a GraphView to select nodes, replacing the selection or
 * keeping it depending on modifier keys. Mouse-down snapshots the selected ids, anchors the origin
 * in content space and starts edge scrolling. Every later mouse move, modifier change or view
 * transform moves the corner and reselects through SetRect. Escape or losing capture restores the
 * snapshot, and deactivation removes the rectangle and undoes the mouse-down setup.
 */
using System.Collections.Generic;
using Controls;
using Localization;
using Metadata;
using UnityEngine.UIElements;
using UnityEngine;

namespace Reflection
{
    class MarqueeSelector : MouseCaptureManipulator
    {
        private GraphView m_GraphView;
        private VisualElement m_Rectangle;
        private bool m_ActionKey;
        private bool m_ShiftKey;
        /// <summary>
        /// Node ids selected at mouse-down, used to restore the selection on Escape or capture
        /// loss.
        /// </summary>
        private HashSet<long> m_CacheSelectionCollection;
        private Vector2 m_RectOrgin;
        private Vector2 m_RectCorner;
        /// <summary>
        /// Last pointer position in panel space, kept so DragFinish can recompute the corner when
        /// the view moves under a still mouse.
        /// </summary>
        private Vector2 m_MousePosition;

        public MarqueeSelector(GraphView graphView)
        {
            m_GraphView = graphView;

            activators.Add(
            new ManipulatorActivationFilter
            {
                button = MouseButton.LeftMouse
            });

            activators.Add(
            new ManipulatorActivationFilter
            {
                button = MouseButton.LeftMouse,
                modifiers = EventModifiers.Shift
            });

            activators.Add(
            new ManipulatorActivationFilter
            {
                button = MouseButton.LeftMouse,
                modifiers = GraphView.GetZoomModifier()
            });

            // Picking is ignored so the rectangle is never the element under the pointer, and
            // absolute positioning lets the left, top, width and height styles place it.
            m_Rectangle = new VisualElement()
            {
                pickingMode = PickingMode.Ignore,
                style = { position = Position.Absolute }
            };

            m_Rectangle.AddToClassList(StringTable.GetString606());
        }

        protected override void RegisterCallbacksOnTarget()
        {
            base.RegisterCallbacksOnTarget();

            // Key events are watched so that pressing or releasing a modifier mid-drag reapplies
            // the selection, and so that Escape can cancel the drag.
            target.RegisterCallback<KeyDownEvent>(HandleEvent, TrickleDown.NoTrickleDown);
            target.RegisterCallback<KeyUpEvent>(HandleEvent, TrickleDown.NoTrickleDown);
        }

        protected override void UnregisterCallbacksFromTarget()
        {
            base.UnregisterCallbacksFromTarget();

            target.UnregisterCallback<KeyDownEvent>(HandleEvent, TrickleDown.NoTrickleDown);
            target.UnregisterCallback<KeyUpEvent>(HandleEvent, TrickleDown.NoTrickleDown);
        }

        private static Rect ToRect(Vector2 origin, Vector2 corner)
        {
            // Flips any negative side so width and height are never negative; origin (50,80) and
            // corner (20,100) give width -30, which becomes x 20 and width 30, so the result is
            // (20,80,30,20).
            Rect selectRect = new Rect(origin.x, origin.y, corner.x - origin.x, corner.y - origin.y);

            if (selectRect.width < 0)
            {
                selectRect.x += selectRect.width;
                selectRect.width = -selectRect.width;
            }

            if (selectRect.height < 0)
            {
                selectRect.y += selectRect.height;
                selectRect.height = -selectRect.height;
            }
            return selectRect;
        }

        protected override void OnMouseDown(MouseDownEvent evt)
        {
            m_ActionKey = evt.actionKey;
            m_ShiftKey = evt.shiftKey;

            //m_MousePosition = 用來記錄剛開始按下的滑鼠的位置。
            m_MousePosition = evt.mousePosition;

            //複製選取元件集合
            m_CacheSelectionCollection = new HashSet<long>(m_GraphView.GetSelectedNodeIds());

            // Without Action or Shift the drag replaces the selection; with either one the
            // existing selection is left in place.
            if (!m_ActionKey && !m_ShiftKey)
                m_GraphView.ClearSelectionAndNotify();

            //在根目錄加上選取框
            m_GraphView.hierarchy.Add(m_Rectangle);

            m_RectOrgin = m_RectCorner = m_GraphView.LocalToContent(evt.currentTarget as VisualElement, evt.localMousePosition);
            Rect r = ToRect(m_RectOrgin, m_RectCorner);
            SetRectangle(r);//初始化Rect

            m_GraphView.BeginEdgeScroll();
            // Paired with EndEdgeScroll and RemoveTransformChangedHandler in OnDeactivate.
            m_GraphView.AddTransformChangedHandler(DragFinish);
            
            evt.StopPropagation();
        }

        private void DragFinish()
        {
            // Runs when the view transform changes and maps the last panel-space mouse position
            // into the new content space, so the corner follows the content under the pointer.
            Vector2 cornerDragFinish = m_GraphView.WorldToContent(m_MousePosition);
            SetRect(cornerDragFinish, m_ActionKey, m_ShiftKey);
        }

        private void SetRectangle(Rect r)
        {
            // The rectangle is kept in content space but styled in its parent's coordinates, so it
            // is converted back before the styles are set.
            r = m_GraphView.ContentToLocal(m_Rectangle.parent, r);

            m_Rectangle.style.left = r.x;
            m_Rectangle.style.top = r.y;
            m_Rectangle.style.width = r.width;
            m_Rectangle.style.height = r.height;
        }

        private bool SetRect(Vector2 corner, bool actionKey, bool shiftKey)
        {
            // Returns false when IsActive() fails, so OnMouseMove lets the event propagate instead
            // of stopping it.
            if(!IsActive())
                return false;

            this.m_RectCorner = corner;
            Rect selectRect = ToRect(m_RectOrgin, m_RectCorner);
            m_GraphView.SelectNodesInRect(selectRect, actionKey, shiftKey);
            SetRectangle(selectRect);
            return true;
        }

        protected override void OnMouseMove(MouseMoveEvent evt)
        {
            m_MousePosition = evt.mousePosition;
            m_ActionKey = evt.actionKey;
            m_ShiftKey = evt.shiftKey;

            Vector2 convertEvtDragPosition = m_GraphView.LocalToContent(target, evt.localMousePosition);

            if (SetRect(convertEvtDragPosition, m_ActionKey, m_ShiftKey))
                evt.StopPropagation();
        }

        protected override void OnMouseUp(MouseUpEvent evt)
        {
            if(m_CacheSelectionCollection != null)
                m_CacheSelectionCollection.Clear();
        }

        protected override void OnMouseCaptureOut(MouseCaptureOutEvent evt)
        {
            base.OnMouseCaptureOut(evt);

            m_GraphView.ClearSelectionAndNotify();

            // Resets the selection to the ids cached at mouse-down, just as the Escape path does.
            foreach (long id in m_CacheSelectionCollection)
                m_GraphView.SetNodeSelected(id, true);
        }

        protected override void OnDeactivate()
        {
            base.OnDeactivate();
            // Undoes OnMouseDown's setup: the rectangle leaves the view, edge scrolling stops and
            // the transform handler is dropped.
            m_Rectangle.RemoveFromHierarchy();
            m_GraphView.EndEdgeScroll();
            m_GraphView.RemoveTransformChangedHandler(DragFinish);
        }

        private void HandleEvent(KeyDownEvent evt)
        {
            if (!IsActive())
                return;

            m_ActionKey = evt.actionKey;
            m_ShiftKey = evt.shiftKey;

            //取消按鍵
            if (evt.keyCode == KeyCode.Escape)
            {
                m_GraphView.ClearSelectionAndNotify();
                foreach (var id in m_CacheSelectionCollection)
                    m_GraphView.SetNodeSelected(id, true);

                EndCapture();
                evt.StopPropagation();
                return;
            }

            // Reapplies the selection with the new modifier state, using the event's
            // originalMousePosition mapped into content space.
            Vector2 originalMousePosition = m_GraphView.WorldToContent(evt.originalMousePosition);
            SetRect(originalMousePosition, m_ActionKey, m_ShiftKey);
        }

        private void HandleEvent(KeyUpEvent evt)
        {
            if (!IsActive())
                return;

            m_ActionKey = evt.actionKey;
            m_ShiftKey = evt.shiftKey;

            if (evt.keyCode != KeyCode.Escape)
            {
                Vector2 originalMousePosition = m_GraphView.WorldToContent(evt.originalMousePosition);
                SetRect(originalMousePosition, m_ActionKey, m_ShiftKey);
            }
        }
    }
}
