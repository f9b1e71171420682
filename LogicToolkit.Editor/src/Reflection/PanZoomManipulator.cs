/*
 * Zooms a view around a point in two ways. Action plus the mouse wheel zooms at the pointer. A
 * right-button drag with the zoom modifier zooms around the press point by the distance dragged.
 * Both paths pass a position in m_Pan's coordinates and a zoom delta to the m_Zoom callback.
 */
using Controls;
using Localization;
using Metadata;
using UnityEngine;
using UnityEngine.UIElements;

namespace Reflection
{
    sealed class PanZoomManipulator : MouseCaptureManipulator
    {
        const float k_ZoomStep = 0.05f;
        const float k_PanSpeed = 0.01f;

        private VisualElement m_Pan;
        private System.Action<Vector2, float> m_Zoom;
        private Vector2 m_StartMousePos;
        private Vector2 m_RectCorner;

        public PanZoomManipulator(VisualElement ve, System.Action<Vector2, float> zoom) : base(TrickleDownMode.TrickleDown)
        {
            m_Pan = ve;
            m_Zoom = zoom;

            activators.Add(
            new ManipulatorActivationFilter()
            {
                button = MouseButton.RightMouse,
                modifiers = GraphView.GetZoomModifier()
            });
        }

        protected override void RegisterCallbacksOnTarget()
        {
            base.RegisterCallbacksOnTarget();
            target.RegisterCallback<WheelEvent>(Zoom, TrickleDown.TrickleDown);
        }

        protected override void UnregisterCallbacksFromTarget()
        {
            base.UnregisterCallbacksFromTarget();
            target.UnregisterCallback<WheelEvent>(Zoom, TrickleDown.TrickleDown);
        }

        private Vector2 GetPanPosition(VisualElement target, Vector2 localMousePosition)
        {
            return target.ChangeCoordinatesTo(m_Pan, localMousePosition);
        }

        void Zoom(WheelEvent evt)
        {
            // Wheel zoom needs the Action key and is skipped while any element holds mouse
            // capture.
            if (!evt.actionKey || MouseCaptureController.IsMouseCaptured())
                return;

            Vector2 panPosition = GetPanPosition(evt.currentTarget as VisualElement, evt.localMousePosition);
            // A positive delta.y gives a negative step; for example delta.y 3 passes -0.15.
            m_Zoom?.Invoke(panPosition, -evt.delta.y * k_ZoomStep);
            evt.StopPropagation();
        }

        protected override void OnMouseDown(MouseDownEvent evt)
        {
            m_StartMousePos = evt.localMousePosition;
            m_RectCorner = GetPanPosition(target, m_StartMousePos);
            target.AddToClassList(StringTable.GetString615());
            evt.StopPropagation();
        }

        protected override void OnMouseMove(MouseMoveEvent evt)
        {
            Vector2 delta = evt.localMousePosition - m_StartMousePos;
            // Rightward and downward movement both add to the step; moving 10 px right and 4 px
            // down passes (10+4)*0.01 = 0.14, applied around the point fixed at mouse-down.
            m_Zoom?.Invoke(m_RectCorner, (delta.x + delta.y) * k_PanSpeed);
            evt.StopPropagation();
            // Resetting the start point makes each move pass only its own increment, not the total
            // since mouse-down.
            m_StartMousePos = evt.localMousePosition;
        }

        protected override void OnDeactivate()
        {
            base.OnDeactivate();
            target.RemoveFromClassList(StringTable.GetString615());
        }
    }
}
