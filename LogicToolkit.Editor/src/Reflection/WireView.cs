/*
 * Draws a wire as a path on a ConnectorElement child: start, optional start handle, optional end
 * handle and end, giving two to four control points. Setting a point or direction only marks the
 * layout dirty; ApplyLayout recomputes the control points and the element's position once it has a
 * parent, then raises LayoutCompleted. Color setters write to the canvas at once but are coalesced
 * into a single scheduled Refreshed event. Hit testing follows the drawn path, and
 * IPortPositionProvider calls are forwarded to portTarget when one is set.
 */
using System;
using Controls;
using Localization;
using LogicToolkit.Editors;
using LogicToolkit.UnityEditorBridge.UIElements.Extensions;
using Metadata;
using PropertyDrawers;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;

namespace Reflection
{
    class WireView : VisualElement, IPortPositionProvider
    {
        private readonly PortTooltipController wireEditor;

        private ConnectorElement canvas;

        /// <summary>
        /// Full handle length; StartHandle and EndHandle may shorten it down to zero.
        /// </summary>
        private const float handleLength = 20;

        /// <summary>
        /// Target that drag-and-drop queries are forwarded to; the null-checked members fall back
        /// to defaults when it is unset.
        /// </summary>
        internal IPortPositionProvider portTarget;

        public VisualElement HitArea => canvas;
        public Vector2 StartDirection
        {
            get => startDirection;
            set
            {
                // Exact equality: an unchanged direction does not dirty the layout.
                if(startDirection==value)
                    return;
                startDirection = value;
                MarkLayoutDirty();
            }
        }

        public Vector2 EndDirection
        {
            get => endDirection;
            set
            {
                if(endDirection==value)
                    return;
                endDirection = value;
                MarkLayoutDirty();
            }
        }

        public Vector2 StartPoint
        {
            get
            {
                return startPoint;
            }
            set
            {

                // Moves of half a unit or less are ignored: (0.3, 0.3) has a squared length of
                // 0.18 and is dropped, while (0.5, 0.1) gives 0.26 and is applied.
                if ((startPoint - value).sqrMagnitude > 1 / 4f)
                {
                    startPoint = value;
                    MarkLayoutDirty();
                }
            }
        }

        public Vector2 EndPoint
        {
            get
            {
                return endPoint;
            }
            set
            {
                if ((endPoint - value).sqrMagnitude > 1 / 4f)
                {
                    endPoint = value;
                    MarkLayoutDirty();
                }
            }
        }

        public static readonly string WireViewClass = StringTable.GetString614();
        /// <summary>
        /// Connector class is the wire class plus a table suffix, so styles can target the two
        /// separately.
        /// </summary>
        public static readonly string ConnectorClass = WireViewClass + StringTable.GetString189();

        private Vector2 startDirection = PortConnector.RightDirection;
        private Vector2 endDirection = PortConnector.RightDirection;

        private Vector2 startPoint;
        private Vector2 endPoint;

        /// <summary>
        /// Starts dirty so the first ApplyLayout after attaching always lays out.
        /// </summary>
        private bool layoutDirty = true;

        /// <summary>
        /// Non-null while a Refreshed call is pending; this is what coalesces color changes.
        /// </summary>
        private IVisualElementScheduledItem scheduledRefresh;

        public event Action Refreshed;

        public event Action LayoutCompleted;

        public SerializedProperty BoundProperty { get; private set; }

        protected virtual void MarkLayoutDirty()
        {
            layoutDirty = true;
            // Only requests a repaint; the control points are recomputed on the next ApplyLayout.
            MarkDirtyRepaint();
        }

        public WireView(PortTooltipController aWireEditor)
        {
            wireEditor = aWireEditor;
            AddToClassList(WireViewClass);
            // Absolute positioning lets LayoutConnectors place the element by setting left and
            // top.
            style.position = Position.Absolute;

            canvas = new ConnectorElement();
            // The canvas itself ignores picking; Overlaps and ContainsPoint forward to its path
            // geometry instead.
            canvas.pickingMode = PickingMode.Ignore;
            canvas.AddToClassList(ConnectorClass);
            Add(canvas);

            RegisterCallback<MouseEnterEvent>(OnMouseEnter);
            RegisterCallback<AttachToPanelEvent>(OnAttachedToPanel );
            RegisterCallback<DetachFromPanelEvent>(OnDetachedFromPanel);
            RegisterCallback<GeometryChangedEvent>(OnGeometryChangedEvent);
        }

        private void OnMouseEnter(MouseEnterEvent evt)
        {
            BringToFront();
        }

        private void OnAttachedToPanel(AttachToPanelEvent evt)
        {
            // The parent is set by now, so a layout deferred while detached is applied here.
            ApplyLayout();

            wireEditor.EditorGraph.GetGraphView().AddLayoutChangedHandler(UpdateGeometry);
        }

        private void OnDetachedFromPanel(DetachFromPanelEvent evt)
        {
            wireEditor.EditorGraph.GetGraphView().RemoveLayoutChangedHandler(UpdateGeometry);
        }

        private void OnGeometryChangedEvent(GeometryChangedEvent evt)
        {
            UpdateGeometry();
        }

        private void UpdateGeometry()
        {
            // Visibility follows whether the bounding box overlaps the graph view's area mapped
            // into this element's space. The editor is told only when that result flips.
            Rect sizeInSurfaceCoordinates = this.GetBoundingBox();
            GraphView drawingSurface = wireEditor.EditorGraph.GetGraphView();

            // Transform the view's bounds into this element's space
            Rect intersectionInChipCoordinates = drawingSurface.ChangeCoordinatesTo(this, new Rect(Vector2.zero, drawingSurface.layout.size));

            bool isInBounds = sizeInSurfaceCoordinates.Overlaps(intersectionInChipCoordinates);
            if (visible != isInBounds)
            {
                visible = isInBounds;
                wireEditor.OnHoverStateChanged(visible);
            }
        }

        private Vector2 GetStartHandle(float ratio = 1)
        {
            return StartPoint + startDirection * handleLength * ratio;
        }

        private Vector2 GetEndHandle(float ratio = 1)
        {
            return EndPoint - endDirection * handleLength * ratio;
        }

        public Vector2 StartHandle
        {
            get
            {
                Vector2 endpoint = GetEndHandle(1);
                // Projects the distance from the start to the full end handle onto the start
                // direction and clamps it to 0..1 of the handle length. With start (0,0),
                // direction (1,0) and the end handle at (10,0), the ratio is 10/20 = 0.5, so the
                // handle sits at (10,0); if the end handle lay behind the start, the ratio would
                // be 0 and the handle would collapse onto the start.
                float newRatio = Mathf.Clamp01(Vector2.Dot(endpoint - StartPoint, startDirection.normalized) / handleLength);
                return GetStartHandle(newRatio);
            }
        }

        public Vector2 EndHandle
        {
            get
            {
                Vector2 endpoint = GetStartHandle(1);
                // Mirror of StartHandle: measured from the full start handle to the end along the
                // end direction.
                float newRatio = Mathf.Clamp01(Vector2.Dot(EndPoint - endpoint, endDirection.normalized) / handleLength);
                return GetEndHandle(newRatio);
            }
        }
        
        public Color PrimaryColor
        {
            get => canvas.PrimaryColor;
            set
            {
                // Equal colors skip the refresh; a change is written to the canvas at once and
                // only the event is deferred.
                if (canvas.PrimaryColor == value) return;
                canvas.PrimaryColor = value;
                
                ScheduleRefresh();
            }
        }
        
        public Color SecondaryColor
        {
            get => canvas.SecondaryColor;
            set
            {
                if (canvas.SecondaryColor == value) return;
                canvas.SecondaryColor = value;
                
                ScheduleRefresh();
            }
        }
        
        public Color AccentColor
        {
            get => canvas.TintColor;
            set
            {
                if (canvas.TintColor == value) return;
                canvas.TintColor = value;
                
                ScheduleRefresh();
            }
        }
        
        private void ScheduleRefresh()
        {
            // At most one refresh is pending: several color changes in a row raise Refreshed once.
            // A color set from inside a Refreshed handler is also absorbed, because the field is
            // cleared only after the event.
            if (scheduledRefresh != null)
                return;
            
            scheduledRefresh = schedule.Execute(OnScheduledRefresh);
        }

        private void OnScheduledRefresh()
        {
            Refreshed?.Invoke();
            scheduledRefresh = null;
        }

        protected virtual void LayoutConnectors()
        {
            if (!layoutDirty)
                return;

            // A zero direction means that end has no handle, which leaves fewer control points.
            bool hasStartHandle = startDirection != Vector2.zero;
            bool hasEndHandle = endDirection != Vector2.zero;

            GraphView graphView = wireEditor.EditorGraph.GetGraphView();
            Vector2 start = graphView.LocalToContent(parent, StartPoint);
            Vector2 startHandle = graphView.LocalToContent(parent, StartHandle);
            Vector2 endHandle = graphView.LocalToContent(parent, EndHandle);
            Vector2 end = graphView.LocalToContent(parent, EndPoint);

            // The origin is the component-wise minimum of all points used, and the control points
            // are stored relative to it. For a start of (100,50), an end of (40,80) and no
            // handles, the origin is (40,50), the points are (60,0) and (0,30), and left and top
            // become 40 and 50.
            Vector2 origin = Vector2.Min(start, end);
            int pointCount = 2;
            if (hasStartHandle)
            {
                origin = Vector2.Min(origin, startHandle);
                pointCount++;
            }
            if (hasEndHandle)
            {
                origin = Vector2.Min(origin, endHandle);
                pointCount++;
            }

            canvas.PointCount = pointCount;
            canvas.SetControlPoint(0, start - origin);
            int index = 1;
            if (hasStartHandle)
            {
                canvas.SetControlPoint(index, startHandle - origin);
                index++;
            }
            if (hasEndHandle)
            {
                canvas.SetControlPoint(index, endHandle - origin);
                index++;
            }
            canvas.SetControlPoint(index, end - origin);

            style.left = origin.x;
            style.top = origin.y;
        }

        public void ApplyLayout()
        {
            // Without a parent nothing is done and the dirty flag stays set, so the layout is
            // applied once the element is attached.
            if (layoutDirty && this.parent != null)
            {
                LayoutConnectors();
        
                // Bounds are refreshed after the control points change and before listeners hear
                // of the layout; the flag is cleared last.
                canvas.RefreshBounds();
                
                LayoutCompleted?.Invoke();
                layoutDirty = false;
            }
        }

        public override bool Overlaps(Rect rectangle)
        {
            // Converted to canvas space, so hits follow the drawn path rather than the element's
            // rectangle.
            return canvas.Overlaps(this.ChangeCoordinatesTo(canvas, rectangle));
        }
        
        public override bool ContainsPoint(Vector2 localPoint)
        {
            return canvas.ContainsPoint(this.ChangeCoordinatesTo(canvas, localPoint));
        }
        
        public Vector2 ToConnectorSpace(Vector2 point)
        {
            point = this.ChangeCoordinatesTo(canvas, point);
            // Snaps the point onto the nearest point of the path and returns it in this element's
            // space.
            Vector2 newPoint = canvas.NearestPointOnPath(in point);
            return canvas.ChangeCoordinatesTo(this, newPoint);
        }

        Vector2 IPortPositionProvider.GetPortPosition(Vector2 aPosition, PortType aPortType)
        {
            // With no target, the given position is returned unchanged.
            if (portTarget == null)
                return aPosition;

            return portTarget.GetPortPosition(aPosition, aPortType);
        }

        Vector2 IPortPositionProvider.GetDefaultOffset()
        {
            if (portTarget == null)
                return Vector2.zero;

            return portTarget.GetDefaultOffset();
        }

        /// <summary>
        /// A dragger that is not in convert mode is refused even if a target would accept it.
        /// </summary>
        bool IPortPositionProvider.CanDrop(PortWireDragger aDragger)
        {
            if (!aDragger.IsConvertPort)
                return false;

            // In convert mode, a drop also needs a target that accepts it.
            return portTarget != null && portTarget.CanDrop(aDragger);
        }

        void IPortPositionProvider.OnDragEnter(PortWireDragger aDragger)
        {
            portTarget.OnDragEnter(aDragger);
        }

        void IPortPositionProvider.OnDrop(Vector2 aPosition, PortWireDragger aDragger)
        {
            portTarget.OnDrop(aPosition, aDragger);
        }

        void IPortPositionProvider.OnDragLeave(PortWireDragger aDragger)
        {
            portTarget.OnDragLeave(aDragger);
        }

        Type IPortPositionProvider.GetDropValueType(PortWireDragger aDragger)
        {
            if (portTarget == null)
                return null;

            return portTarget.GetDropValueType(aDragger);
        }

        bool IPortPositionProvider.TryGetPortColor(PortWireDragger aDragger, out Color color)
        {
            if (portTarget == null)
            {
                // With no target, the color is white and no color is reported.
                color = Color.white;
                return false;
            }

            return portTarget.TryGetPortColor(aDragger, out color);
        }

        bool IPortPositionProvider.IsExclusive(PortWireDragger aDragger) => portTarget?.IsExclusive(aDragger) ?? false;
    }
}
