/*
 * Draws a copy of the wire being dragged onto the graph overview. The marker copies each control
 * point of the wire, moves it into graph content space, and then applies the overview's view
 * matrix. Point updates follow the overview's ViewChanged event, the wire's layout completion and
 * its geometry changes. Colour updates follow the wire's Refreshed event. All subscriptions are
 * made on attach and undone on detach.
 */
using Controls;

using Localization;

using LogicToolkit.Editors;

using Reflection;

using UnityEngine;
using UnityEngine.UIElements;

namespace Metadata
{
    class OverlayLayer : VisualElement
    {
        public static readonly string OverlayStyleClass = StringTable.GetString188();
        public static readonly string MarkerStyleClass = OverlayStyleClass + StringTable.GetString189();

        ConnectorElement m_Marker;
        PortTooltipController m_TooltipController;

        internal OverlayLayer(PortTooltipController tooltipController)
        {
            m_TooltipController = tooltipController;

            AddToClassList(OverlayStyleClass);
            style.position = Position.Absolute;

            // Picking is ignored so the marker never takes pointer events from the overview below
            // it.
            m_Marker = new ConnectorElement() { pickingMode = PickingMode.Ignore };
            m_Marker.AddToClassList(MarkerStyleClass);
            Add(m_Marker);

            RegisterCallback<AttachToPanelEvent>(OnAttach);
            RegisterCallback<DetachFromPanelEvent>(OnDetach);
        }

        void OnAttach(AttachToPanelEvent evt)
        {
            GraphCanvas canvas = m_TooltipController.EditorGraph.GetOverlay();
            canvas.ViewChanged += UpdateMarker;

            WireView wire = m_TooltipController.DragWire;
            wire.LayoutCompleted += UpdateMarker;
            wire.Refreshed += UpdateColors;
            wire.RegisterCallback<GeometryChangedEvent>(OnWireGeometryChanged);

            // Both updates run once on attach, so the marker matches the wire before any event
            // fires.
            UpdateMarker();
            UpdateColors();
        }

        void OnDetach(DetachFromPanelEvent evt)
        {
            GraphCanvas canvas = m_TooltipController.EditorGraph.GetOverlay();
            canvas.ViewChanged -= UpdateMarker;

            WireView wire = m_TooltipController.DragWire;
            wire.LayoutCompleted -= UpdateMarker;
            wire.Refreshed -= UpdateColors;
            wire.UnregisterCallback<GeometryChangedEvent>(OnWireGeometryChanged);
        }

        void OnWireGeometryChanged(GeometryChangedEvent evt)
        {
            UpdateMarker();
        }

        void UpdateMarker()
        {
            GraphEditor graphEditor = m_TooltipController.EditorGraph;
            GraphView graphView = graphEditor.GetGraphView();
            GraphCanvas canvas = graphEditor.GetOverlay();

            ConnectorElement source = m_TooltipController.DragWire.HitArea as ConnectorElement;
            int count = source.PointCount;
            // The point count is set first, and then every index from 0 to count - 1 is written.
            // Bounds are refreshed only after the last point is written.
            m_Marker.PointCount = count;
            for (int i = 0; i < count; i++)
            {
                // Each point goes from the wire parent's space to graph content space, then through
                // the minimap transform.
                Vector2 point = graphView.LocalToContent(source.parent, source.GetControlPoint(i));
                m_Marker.SetControlPoint(i, canvas.ContentPointToScreen(point));
            }

            m_Marker.RefreshBounds();
        }

        void UpdateColors()
        {
            WireView wire = m_TooltipController.DragWire;
            // The wire's accent colour becomes the marker's tint.
            m_Marker.PrimaryColor = wire.PrimaryColor;
            m_Marker.SecondaryColor = wire.SecondaryColor;
            m_Marker.TintColor = wire.AccentColor;
        }
    }
}
