using JetBrains.Annotations;
using Connectors;
using Localization;
using LogicToolkit.UnityEditorBridge.UIElements;
using LogicToolkit.UnityEditorBridge.UIElements.Extensions;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Pool;
using UnityEngine.UIElements;

namespace Controls
{
    /// <summary>
    /// A visual element representing a connection between nodes in the graph.
    /// Renders a polyline with an optional halo and a solid, dashed or dotted stroke.
    /// </summary>
    internal class ConnectorElement : VisualElement
    {
        #region StyleSheet Constants

        /// <summary>
        /// Added to every instance in the constructor, so style sheets can target all connectors
        /// through this class.
        /// </summary>
        public static readonly string StyleClass = StringTable.GetString358();

        #endregion

        /// <summary>
        /// Each binding is re-read in OnCustomStyleResolved. The initializers set the fallbacks: a
        /// 2-unit stroke and a spacing of 10 for dots, dashes and gaps.
        /// </summary>
        readonly FloatStyleBinding m_StrokeWidth = new FloatStyleBinding(StringTable.GetString347()) { DefaultValue = 2f };
        readonly FloatStyleBinding m_HaloWidth = new FloatStyleBinding(StringTable.GetString348());
        readonly ColorStyleBinding m_HaloStartColor = new ColorStyleBinding(StringTable.GetString349());
        readonly ColorStyleBinding m_HaloEndColor = new ColorStyleBinding(StringTable.GetString350());
        readonly EnumStyleProperty<Stroke> m_Stroke = new EnumStyleProperty<Stroke>(StringTable.GetString351());
        readonly ObjectStyleProperty<Texture2D> m_StrokeTexture = new ObjectStyleProperty<Texture2D>(StringTable.GetString352());
        readonly FloatStyleBinding m_StrokeScale = new FloatStyleBinding(StringTable.GetString353()) { DefaultValue = 10f };
        readonly FloatStyleBinding m_StrokeOffset = new FloatStyleBinding(StringTable.GetString354()) { DefaultValue = 0f };
        readonly FloatStyleBinding m_DashSize = new FloatStyleBinding(StringTable.GetString355()) { DefaultValue = 10f };
        readonly FloatStyleBinding m_GapSize = new FloatStyleBinding(StringTable.GetString356()) { DefaultValue = 10f };
        readonly FloatStyleBinding m_InnerStrokeWidth = new FloatStyleBinding(StringTable.GetString357()) { DefaultValue = 0f };

        /// <summary>
        /// Both flags start true, so the first RefreshBounds and the first paint build the layout
        /// and the local points. RefreshBounds clears m_PointsDirty; RebuildLocalPoints clears
        /// m_LocalPointsDirty.
        /// </summary>
        bool m_PointsDirty = true;
        bool m_LocalPointsDirty = true;
        /// <summary>
        /// m_Points holds the points as set by callers, in parent coordinates. m_LocalPoints is the
        /// simplified copy in this element's space, and it is what painting and hit tests read.
        /// </summary>
        readonly List<Vector2> m_Points = new List<Vector2>();
        readonly List<Vector2> m_LocalPoints = new List<Vector2>();

        /// <summary>
        /// This is the lower bound of the padding UpdateLayout adds around the points. For example,
        /// a stroke width of 1 gives 1 * 0.5 + 1 = 1.5, which is raised to 1.75.
        /// </summary>
        public const float MinOutlinePadding = 1.75f;

        private Color m_PrimaryColor;
        private Color m_SecondaryColor;
        private Color m_TintColor;

        private float m_HitTolerance;
        /// <summary>
        /// This is 65535, the largest value a ushort index can hold. DrawGeometryLine divides it by
        /// the vertices per instance to cap how many instances one line may emit.
        /// </summary>
        private const int k_MaxVertexCount = UInt16.MaxValue;

        /// <summary>
        /// The unit quad is centred on the origin, so scaling it by the radius and rotating it
        /// keeps each instance centred on its path position.
        /// </summary>
        static readonly Vertex[] s_QuadVertices =
        {
            new Vertex { position = new Vector2(-0.5f, -0.5f), uv = new Vector2(0f, 1f) },
            new Vertex { position = new Vector2(0.5f, -0.5f), uv = new Vector2(1f, 1f) },
            new Vertex { position = new Vector2(-0.5f, 0.5f), uv = new Vector2(0f, 0f) },
            new Vertex { position = new Vector2(0.5f, 0.5f), uv = new Vector2(1f, 0f) }
        };

        /// <summary>
        /// Two triangles that share the edge between vertices 1 and 2. The indices are local to
        /// each 4-vertex allocation.
        /// </summary>
        static readonly ushort[] s_QuadIndices = { 0, 1, 2, 2, 1, 3 };

        /// <summary>
        /// Gets or sets the stroke color at the start of the connection.
        /// </summary>
        public Color PrimaryColor
        {
            get => m_PrimaryColor;
            set
            {
                // The equality guard avoids a repaint when the value is unchanged.
                if (m_PrimaryColor == value)
                    return;
                m_PrimaryColor = value;
                MarkDirtyRepaint();
            }
        }

        /// <summary>
        /// Gets or sets the stroke color at the end of the connection.
        /// </summary>
        public Color SecondaryColor
        {
            get => m_SecondaryColor;
            set
            {
                if (m_SecondaryColor == value)
                    return;
                m_SecondaryColor = value;
                MarkDirtyRepaint();
            }
        }

        /// <summary>
        /// Gets or sets the tint multiplied into the stroke colors.
        /// </summary>
        public Color TintColor
        {
            get => m_TintColor;
            set
            {
                if (m_TintColor == value)
                    return;
                m_TintColor = value;
                MarkDirtyRepaint();
            }
        }

        /// <summary>
        /// Gets or sets the override width for the stroke (in logical units).
        /// </summary>
        [CanBeNull]
        public float? BaseWidthOverride
        {
            get => m_StrokeWidth.InlineValue;
            set
            {
                if (m_StrokeWidth.InlineValue == value)
                    return;
                m_StrokeWidth.InlineValue = value;
                RefreshBounds();
                MarkDirtyRepaint();
            }
        }

        /// <summary>
        /// Gets or sets the distance from the path within which points hit the connection.
        /// </summary>
        public float HitTolerance
        {
            get => m_HitTolerance;
            // UpdateLayout also uses this value as the minimum bounds padding. Setting it here
            // does not change the layout until the layout is next rebuilt.
            set => m_HitTolerance = value;
        }

        /// <summary>
        /// Gets or sets the number of points in the path.
        /// </summary>
        public int PointCount
        {
            get => m_Points.Count;
            set
            {
                // If value is negative, RemoveRange throws ArgumentOutOfRangeException.
                if (m_Points.Count == value)
                    return;
                // Adjust the list size if needed
                if (m_Points.Count > value)
                {
                    // Shrinking drops points from the end of the path.
                    m_Points.RemoveRange(value, m_Points.Count - value);
                }
                else if (m_Points.Count < value)
                {
                    // Growing appends zero vectors, which sit at the parent's origin until the
                    // caller sets them.
                    for (int i = m_Points.Count; i < value; i++)
                    {
                        // Add default point
                        m_Points.Add(new Vector2());
                    }
                }

                OnPointsChanged();
            }
        }

        /// <summary>
        /// Gets the point at the specified index in the path.
        /// </summary>
        /// <param name="index">The zero-based index of the point in the path.</param>
        /// <returns>The point in the path at the specified index.</returns>
        public Vector2 GetControlPoint(int index) => m_Points[index];

        /// <summary>
        /// Sets the point at the specified index in the path.
        /// </summary>
        /// <param name="index">The zero-based index of the point in the path.</param>
        /// <param name="value">The new point location in the path.</param>
        public void SetControlPoint(int index, Vector2 value)
        {
            // The list indexer throws if index is out of range. An unchanged point does not mark
            // the path dirty.
            if (m_Points[index] == value)
                return;
            m_Points[index] = value;
            OnPointsChanged();
        }

        /// <summary>
        /// Gets the list of points defining the path (in parent coordinates).
        /// </summary>
        public List<Vector2> ControlPoints => m_Points;

        /// <summary>
        /// Gets or sets the override width of the halo drawn around the stroke.
        /// </summary>
        [CanBeNull]
        public float? HaloWidthOverride
        {
            get => m_HaloWidth.InlineValue;
            set
            {
                if (m_HaloWidth.InlineValue == value)
                    return;
                m_HaloWidth.InlineValue = value;
                MarkDirtyRepaint();
            }
        }

        /// <summary>
        /// Gets or sets the override start color for the halo gradient.
        /// </summary>
        [CanBeNull]
        public Color? HaloStartColorOverride
        {
            get => m_HaloStartColor.InlineValue;
            set
            {
                if (m_HaloStartColor.InlineValue == value)
                    return;
                m_HaloStartColor.InlineValue = value;
                MarkDirtyRepaint();
            }
        }

        /// <summary>
        /// Gets or sets the override end color for the halo gradient.
        /// </summary>
        [CanBeNull]
        public Color? HaloEndColorOverride
        {
            get => m_HaloEndColor.InlineValue;
            set
            {
                if (m_HaloEndColor.InlineValue == value)
                    return;
                m_HaloEndColor.InlineValue = value;
                MarkDirtyRepaint();
            }
        }

        /// <summary>
        /// Gets the halo start color, or a clear color if none is set.
        /// </summary>
        public Color ComputedHaloStartColor
        {
            get
            {
                // An unresolved colour gives Color.clear, so the halo is invisible rather than
                // falling back to a default.
                Color? color = m_HaloStartColor.GetResolvedValue();
                return color ?? Color.clear;
            }
        }

        /// <summary>
        /// Gets the halo end color, or a clear color if none is set.
        /// </summary>
        public Color ComputedHaloEndColor
        {
            get
            {
                Color? color = m_HaloEndColor.GetResolvedValue();
                return color ?? Color.clear;
            }
        }

        /// <summary>
        /// Gets the color used for the start of the halo.
        /// </summary>
        public Color HaloStartColor => m_HaloStartColor.GetResolvedValue();

        /// <summary>
        /// Gets the color used for the end of the halo.
        /// </summary>
        public Color HaloEndColor => m_HaloEndColor.GetResolvedValue();

        /// <summary>
        /// Initializes the connection element with default values and registers resolved-style callbacks.
        /// </summary>
        public ConnectorElement()
        {
            // White is the identity for colour multiplication, so by default the tint leaves the
            // primary and secondary colours unchanged.
            m_PrimaryColor = Color.white;
            m_SecondaryColor = Color.white;
            m_TintColor = Color.white;
            m_HitTolerance = 8f;

            // Add CSS class and event callbacks
            AddToClassList(StyleClass);
            // Geometry is produced only when UI Toolkit asks for visual content. The style
            // callback keeps the cached bindings current before that happens.
            generateVisualContent += OnPaintContent;
            RegisterCallback<CustomStyleResolvedEvent>(OnCustomStyleResolved);
        }

        /// <summary>
        /// Updates internal style caches when custom style-resolved events occur.
        /// </summary>
        /// <param name="evt">The custom style resolved event.</param>
        private void OnCustomStyleResolved(CustomStyleResolvedEvent evt)
        {
            // Every binding is resolved first, and then a single repaint is requested.
            ICustomStyle styles = evt.customStyle;
            m_StrokeWidth.ResolveFromStyle(styles);
            m_HaloWidth.ResolveFromStyle(styles);
            m_HaloStartColor.ResolveFromStyle(styles);
            m_HaloEndColor.ResolveFromStyle(styles);
            m_Stroke.ResolveFromStyle(styles);
            m_StrokeTexture.ResolveFromStyle(styles);
            m_StrokeScale.ResolveFromStyle(styles);
            m_StrokeOffset.ResolveFromStyle(styles);
            m_DashSize.ResolveFromStyle(styles);
            m_GapSize.ResolveFromStyle(styles);
            m_InnerStrokeWidth.ResolveFromStyle(styles);
            MarkDirtyRepaint();
        }

        /// <summary>
        /// Paints the connection content based on the local path points.
        /// </summary>
        /// <param name="context">The mesh generation context.</param>
        void OnPaintContent([NotNull] MeshGenerationContext context)
        {
            // Verify stroke width
            float strokeWidthValue = m_StrokeWidth.GetResolvedValue();
            // A non-positive width draws nothing at all, including the halo and the inner stroke.
            if (strokeWidthValue <= 0f)
                return;

            // Ensure we have the correct collection of points to paint
            RebuildLocalPoints();
            // RebuildLocalPoints returns early unless something is dirty. An empty path leaves
            // nothing to paint.
            if (m_LocalPoints.Count == 0)
                return;

            // Paint the connection based on the set parameters
            float haloWidth = m_HaloWidth.GetResolvedValue();
            Stroke stroke = m_Stroke.GetResolvedValue();
            Texture2D strokeTexture = m_StrokeTexture.GetResolvedValue();
            float scale = m_StrokeScale.GetResolvedValue();
            float offset = m_StrokeOffset.GetResolvedValue();
            // Within each case the halo is drawn first, then the stroke, then the inner stroke, so
            // later layers cover earlier ones. The halo extends haloWidth past both edges: a width
            // of 2 with a halo of 3 gives 2 + 3 * 2 = 8.
            switch (stroke)
            {
                case Stroke.Solid:
                    Painter2D painter = context.painter2D;
                    float borderWidth = m_InnerStrokeWidth.GetResolvedValue();
                    // Paint the halo directly behind the solid stroke
                    if (haloWidth > 0f)
                    {
                        DrawAntialiasedLine(
                            painter, m_LocalPoints,
                            strokeWidthValue + haloWidth * 2f,
                            HaloStartColor, HaloEndColor);
                    }
                    // Paint the actual stroke
                    DrawAntialiasedLine(
                        painter, m_LocalPoints,
                        strokeWidthValue,
                        PrimaryColor * TintColor, SecondaryColor * TintColor);
                    // Paint the inner stroke
                    if (borderWidth > 0f)
                    {
                        // The inner stroke is a row of texture quads or filled circles spaced by
                        // the stroke scale, not a continuous line.
                        DrawGeometryLine(
                            context, m_LocalPoints, borderWidth,
                            PrimaryColor * TintColor, SecondaryColor * TintColor,
                            scale, offset, strokeTexture);
                    }
                    break;

                case Stroke.Dashed:
                    Painter2D painter_dashed = context.painter2D;
                    float border = m_InnerStrokeWidth.GetResolvedValue();
                    float dashSize = m_DashSize.GetResolvedValue();
                    float gapSize = m_GapSize.GetResolvedValue();
                    // Paint the halo directly behind the dashed stroke
                    if (haloWidth > 0f)
                    {
                        // The halo reuses the dash and gap sizes, so its pieces line up with the
                        // dashes drawn over it.
                        DrawAntialiasedLine(
                            painter_dashed, m_LocalPoints,
                            strokeWidthValue + haloWidth * 2f,
                            HaloStartColor, HaloEndColor, dashSize, gapSize);
                    }
                    // Paint the actual stroke
                    DrawAntialiasedLine(
                        painter_dashed, m_LocalPoints,
                        strokeWidthValue,
                        PrimaryColor * TintColor, SecondaryColor * TintColor,
                        dashSize, gapSize);
                    // Paint the inner stroke
                    if (border > 0f)
                    {
                        DrawGeometryLine(
                            context, m_LocalPoints, border,
                            PrimaryColor * TintColor, SecondaryColor * TintColor,
                            scale, offset, strokeTexture);
                    }
                    break;

                // Halo and stroke use the same scale and offset, so each larger halo dot sits
                // directly under a stroke dot.
                case Stroke.Dotted:
                    // Paint the halo first
                    if (haloWidth > 0f)
                    {
                        DrawGeometryLine(
                            context, m_LocalPoints,
                            strokeWidthValue + haloWidth * 2f,
                            HaloStartColor, HaloEndColor,
                            scale, offset, strokeTexture);
                    }
                    DrawGeometryLine(
                        context, m_LocalPoints, strokeWidthValue,
                        PrimaryColor * TintColor, SecondaryColor * TintColor,
                        scale, offset, strokeTexture);
                    break;
            }
        }

        /// <summary>
        /// Checks if a point is contained within the connection controls shape.
        /// </summary>
        /// <param name="localPoint">The local point to check.</param>
        /// <returns>True if the point is contained within the shape; otherwise, false.</returns>
        public override bool ContainsPoint(Vector2 localPoint)
        {
            // The element rect check rejects far points cheaply before any segment math runs.
            if (!base.ContainsPoint(localPoint))
                return false;
            List<Vector2> ps = m_LocalPoints;
            // With one point the loop does not run, so a single point never counts as a hit.
            if (ps.Count > 0)
            {
                // Squared distances avoid square roots. dsq0 is carried forward so each point's
                // distance is computed once.
                float dsq0 = (ps[0] - localPoint).sqrMagnitude;
                float bibsq = m_HitTolerance * m_HitTolerance;
                for (int i = 0; i < ps.Count - 1; i++)
                {
                    Vector2 p0 = ps[i];
                    Vector2 p1 = ps[i + 1];
                    Vector2 p10 = p1 - p0;
                    float dsq1 = (p1 - localPoint).sqrMagnitude;
                    float lsq = p10.sqrMagnitude;

                    // This only considers points closer to both ends than the segment is long. For
                    // a segment of length 10, a point 11 units from either end is skipped.
                    if (dsq0 < lsq && dsq1 < lsq)
                    {
                        // d is the cross product of the segment with the vector to the point,
                        // which equals the perpendicular distance times the segment length. For
                        // (0,0)-(10,0) and the point (5,3), d = -30; then 900 < 64 * 100 with
                        // tolerance 8, so it is a hit.
                        float d = (p10.y * localPoint.x) - (p10.x * localPoint.y) + (p1.x * p0.y) - (p1.y * p0.x);
                        if (d * d < bibsq * lsq)
                            return true;
                    }
                    // The end distance of this segment becomes the start distance of the next.
                    dsq0 = dsq1;
                }
            }
            return false;
        }

        /// <summary>
        /// Determines whether a line segment intersects a rectangle.
        /// </summary>
        /// <param name="rect">The rectangle to check.</param>
        /// <param name="p1">The first endpoint of the line segment.</param>
        /// <param name="p2">The second endpoint of the line segment.</param>
        /// <returns>True if the line segment intersects the rectangle; otherwise, false.</returns>
        public static bool SegmentIntersectsRect(in Rect rect, in Vector2 p1, in Vector2 p2)
        {
            // Compute the minimum and maximum X values for the segment.
            float minX = Mathf.Min(p1.x, p2.x);
            // The segment's x-range is clipped to the rectangle first. An empty result means no
            // overlap in x.
            float maxX = Mathf.Max(p1.x, p2.x);

            // Find the intersection of that range with the rectangle's x-range.
            if (maxX > rect.xMax) maxX = rect.xMax;
            if (minX < rect.xMin) minX = rect.xMin;

            // If the result is an empty interval, then the whole line is outside the
            // range (in the X dimension).
            if (minX > maxX)
                return false;

            // Compute the minimum and maximum Y values for the segment.
            float minY = Mathf.Min(p1.y, p2.y);
            float maxY = Mathf.Max(p1.y, p2.y);

            // Compute the dx and dy for the segment.
            float dx = p2.x - p1.x;
            // Exactly vertical segments keep their own y-range. Any other segment takes the line's
            // y-values at the clipped x-ends.
            if (Mathf.Abs(dx) > float.Epsilon) // discount vertical segments.
            {
                float dy = p2.y - p1.y;
                float y_intercept = p1.y - (dy / dx) * p1.x;
                minY = (dy / dx) * minX + y_intercept;
                maxY = (dy / dx) * maxX + y_intercept;
            }

            // A falling line yields minY > maxY, so the two values are swapped before clipping.
            if (minY > maxY)
            {
                float tmp = maxY;
                maxY = minY;
                minY = tmp;
            }

            // For example, (0,0)-(10,10) against x 5..20 and y 0..3 gives x 5..10 and y 5..10.
            // Clipping y then gives 5 > 3, so the result is false.
            if (maxY > rect.yMax) maxY = rect.yMax;
            if (minY < rect.yMin) minY = rect.yMin;

            if (minY > maxY)
                return false;

            return true;
        }

        /// <summary>
        /// Determines whether the connection overlaps with a specified rectangle.
        /// </summary>
        /// <param name="rect">The rectangle to test for intersection.</param>
        /// <returns>True if any segment of the connection intersects the rectangle; otherwise, false.</returns>
        public override bool Overlaps(Rect rect)
        {
            // rect must be in local coordinates to match m_LocalPoints, which reflect the last
            // rebuild done during painting.
            if (base.Overlaps(rect))
            {
                for (int i = 0; i < m_LocalPoints.Count - 1; i++)
                {
                    Vector2 p1 = m_LocalPoints[i];
                    Vector2 p2 = m_LocalPoints[i + 1];
                    if (SegmentIntersectsRect(rect, p1, p2))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Finds the nearest point on the path to the specified local point.
        /// </summary>
        /// <param name="localPoint">The local point to compare against.</param>
        /// <returns>The nearest point on the path.</returns>
        public Vector2 NearestPointOnPath(in Vector2 localPoint)
        {
            // With fewer than two points this returns Vector2.zero, which looks the same as a real
            // point at the origin.
            if (m_LocalPoints.Count < 2)
                return Vector2.zero;
            Vector2 nearestPoint = Vector2.zero;
            float nearestDistance = float.PositiveInfinity;
            for (int i = 0; i < m_LocalPoints.Count - 1; i++)
            {
                Vector2 linePoint1 = m_LocalPoints[i];
                Vector2 linePoint2 = m_LocalPoints[i + 1];
                Vector2 point = ClosestPointToLineSegment(localPoint, linePoint1, linePoint2);
                float distance = Vector2.Distance(localPoint, point);
                // The strict comparison keeps the earlier segment when two segments are equally
                // close.
                if (distance < nearestDistance)
                {
                    nearestPoint = point;
                    nearestDistance = distance;
                }
            }
            return nearestPoint;
        }

        /// <summary>
        /// Returns the closest point on a line segment defined by two points.
        /// </summary>
        /// <param name="point">The reference point.</param>
        /// <param name="linePoint1">The first endpoint of the line segment.</param>
        /// <param name="linePoint2">The second endpoint of the line segment.</param>
        /// <returns>The closest point on the line segment.</returns>
        static Vector2 ClosestPointToLineSegment(
            in Vector2 point,
            in Vector2 linePoint1,
            in Vector2 linePoint2)
        {
            // If both ends are equal, normalized gives a zero vector, the projection is 0, and
            // linePoint1 is returned.
            Vector2 lineSegment = linePoint2 - linePoint1;
            Vector2 point2LinePoint1 = point - linePoint1;
            // Project the point onto the line.
            float projection = Vector2.Dot(point2LinePoint1, lineSegment.normalized);
            // If the projection is outside the segment, clamp it.
            if (projection < 0f)
                return linePoint1;
            // For example, with (0,0)-(4,0) and the point (6,2), the projection is 6 > 4, so (4,0)
            // is returned.
            if (projection > lineSegment.magnitude)
                return linePoint2;
            // Otherwise, compute the actual closest point.
            return linePoint1 + (lineSegment.normalized * projection);
        }

        /// <summary>
        /// This only marks the points dirty. Bounds and local points are rebuilt once RefreshBounds
        /// runs. Overrides should call base.
        /// </summary>
        protected virtual void OnPointsChanged()
        {
            m_PointsDirty = true;
            MarkDirtyRepaint();
        }

        public virtual void RefreshBounds()
        {
            // Without a parent the dirty flag stays set, so a later call made after attaching
            // still does the work.
            if (parent == null)
                return;
            if (m_PointsDirty)
            {
                UpdateLayout();
                m_LocalPointsDirty = true;
                m_PointsDirty = false;
            }
            MarkDirtyRepaint();
        }

        void UpdateLayout()
        {
            // With fewer than two points the current layout is left unchanged.
            if (m_Points.Count < 2)
                return;
            // Set initial rect from first and last points.
            Vector2 first = m_Points[m_Points.Count - 1];
            Vector2 last = m_Points[0];
            Rect layout = new Rect(
                Vector2.Min(first, last),
                new Vector2(Mathf.Abs(last.x - first.x), Mathf.Abs(last.y - first.y)));
            // Encompass intermediate points.
            for (int i = 1; i < m_Points.Count - 1; i++)
            {
                if (!layout.Contains(m_Points[i]))
                {
                    // Expand layout to include r
                    Vector2 r = m_Points[i];
                    layout.xMin = Math.Min(layout.xMin, r.x);
                    layout.yMin = Math.Min(layout.yMin, r.y);
                    layout.xMax = Math.Max(layout.xMax, r.x);
                    layout.yMax = Math.Max(layout.yMax, r.y);
                }
            }
            float strokeWidthValue = m_StrokeWidth.GetResolvedValue();
            // The padding is the largest of half the stroke plus 1, MinOutlinePadding and the hit
            // tolerance. A stroke of 2 gives 2, and tolerance 8 lifts this to 8.
            float outLineWidth = Mathf.Max(strokeWidthValue * 0.5f + 1f, MinOutlinePadding);
            outLineWidth = Mathf.Max(outLineWidth, m_HitTolerance);
            // Moving xMin keeps xMax fixed, and adding to width then moves xMax, so both sides are
            // padded. For example, x 0..100 with padding 8 becomes -8..108.
            layout.xMin -= outLineWidth;
            layout.yMin -= outLineWidth;
            layout.width += outLineWidth;
            layout.height += outLineWidth;
            // Local points depend on where this element sits, so they are rebuilt only when the
            // layout actually moves.
            if (this.layout != layout)
            {
                this.SetLayout(layout);
                m_LocalPointsDirty = true;
            }
        }

        protected virtual void RebuildLocalPoints()
        {
            // Work is skipped unless the points or the layout changed since the last rebuild.
            if (!m_LocalPointsDirty && m_Points != null)
                return;
            // The pooled list is returned in the finally block even if conversion throws.
            var point = ListPool<Vector2>.Get(out var points);
            try
            {
                SimplifyPolyline(m_Points, points);
                m_LocalPoints.Clear();
                foreach (Vector2 r in points)
                {
                    // This converts from parent coordinates into this element's space, so a parent
                    // is required here.
                    Vector2 w = parent.ChangeCoordinatesTo(this, r);
                    m_LocalPoints.Add(w);
                }
                // The flag is cleared only after every point has been converted.
                m_LocalPointsDirty = false;
            }
            finally
            {
                point.Dispose();
            }
        }

        private static void SimplifyPolyline(List<Vector2> source, List<Vector2> result)
        {
            // Zero or one point is copied unchanged.
            if (source.Count < 2)
            {
                result.AddRange(source);
                return; // Handle trivial cases
            }
            result.Add(source[0]); // Always keep the first point

            // Each point is judged against its original neighbours, not against the last kept
            // point. For example, (0,0),(5,0),(10,0),(10,5) becomes (0,0),(10,0),(10,5).
            for (int i = 1; i < source.Count - 1; i++)
            {
                Vector2 prev = source[i - 1];
                Vector2 curr = source[i];
                Vector2 next = source[i + 1];

                Vector2 d1 = curr - prev;
                Vector2 d2 = next - curr;

                // Keep if the direction changes
                if (!Collinear(in d1, in d2))
                {
                    result.Add(curr);
                }
            }
            result.Add(source[source.Count - 1]); // Always keep last point
        }

        /// <summary>
        /// Computes the 2D cross product between two vectors.
        /// </summary>
        /// <param name="a">The first vector.</param>
        /// <param name="b">The second vector.</param>
        /// <returns>The cross product value.</returns>
        private static float Cross2D(in Vector2 a, in Vector2 b) => a.x * b.y - b.x * a.y;

        /// <summary>
        /// Determines whether two direction vectors are collinear.
        /// </summary>
        /// <param name="d1">The first direction vector.</param>
        /// <param name="d2">The second direction vector.</param>
        /// <returns>True if the vectors are collinear and point in the same general direction; otherwise, false.</returns>
        private static bool Collinear(in Vector2 d1, in Vector2 d2) =>
            Mathf.Approximately(Cross2D(in d1, in d2), 0f) && Vector2.Dot(d1, d2) >= 0;

        private static void DrawAntialiasedLine(
            Painter2D painter,
            List<Vector2> points, float width,
            Color startColor, Color endColor)
        {
            // Both colours are multiplied by the bridge's play-mode tint. The alpha keys come from
            // the same colours, so transparency fades along with hue.
            startColor *= UIElementsUtilityBridge.editorPlayModeTintColor;
            endColor *= UIElementsUtilityBridge.editorPlayModeTintColor;
            Gradient gradient = new Gradient();
            gradient.SetKeys(
                new[]
                {
                    new GradientColorKey { color = startColor, time = 0f },
                    new GradientColorKey { color = endColor, time = 1f }
                },
                new[]
                {
                    new GradientAlphaKey { alpha = startColor.a, time = 0f },
                    new GradientAlphaKey { alpha = endColor.a, time = 1f }
                }
            );
            painter.strokeGradient = gradient;
            painter.lineJoin = LineJoin.Round;
            // Round caps and joins keep the ends of a continuous line and its corners smooth.
            painter.lineCap = LineCap.Round;
            painter.lineWidth = width;
            painter.BeginPath();
            for (int i = 0; i < points.Count; i++)
            {
                Vector2 point = points[i];
                if (i == 0)
                    painter.MoveTo(point);
                else
                    painter.LineTo(point);
            }
            painter.Stroke();
        }

        private static void DrawAntialiasedLine(
            Painter2D painter,
            List<Vector2> points, float width,
            Color startColor, Color endColor,
            float dashSize, float gapSize)
        {
            startColor *= UIElementsUtilityBridge.editorPlayModeTintColor;
            endColor *= UIElementsUtilityBridge.editorPlayModeTintColor;
            Gradient gradient = new Gradient();
            gradient.SetKeys(
                new[]
                {
                    new GradientColorKey { color = startColor, time = 0f },
                    new GradientColorKey { color = endColor, time = 1f }
                },
                new[]
                {
                    new GradientAlphaKey { alpha = startColor.a, time = 0f },
                    new GradientAlphaKey { alpha = endColor.a, time = 1f }
                }
            );
            painter.strokeGradient = gradient;
            painter.lineJoin = LineJoin.Round;
            // Butt caps end each dash exactly at its computed length. Round caps would lengthen
            // every dash by the line width.
            painter.lineCap = LineCap.Butt;
            painter.lineWidth = width;
            painter.BeginPath();

            // dashRemain is where the current pattern piece resumes within the segment. A negative
            // value means part of the piece was already laid on the previous segment.
            float dashRemain = 0f;
            bool drawingDash = true;
            // points must be non-empty; the caller guarantees this.
            Vector2 previousPoint = points[0];
            for (int i = 1; i < points.Count; i++)
            {
                Vector2 currentPoint = points[i];
                Vector2 segment = currentPoint - previousPoint;
                float segmentLength = segment.magnitude;
                segment.Normalize();

                while (dashRemain < segmentLength)
                {
                    float dashDistanceRemain = segmentLength - dashRemain;
                    float patternLength = drawingDash ? dashSize : gapSize;
                    float patternRealized = Mathf.Min(patternLength, dashDistanceRemain);
                    if (drawingDash)
                    {
                        // The start is clamped to 0 because the part before it was drawn at the
                        // end of the previous segment.
                        Vector2 startPoint = previousPoint + segment * Mathf.Max(dashRemain, 0f);
                        Vector2 endPoint = previousPoint + segment * (dashRemain + patternRealized);
                        painter.MoveTo(startPoint);
                        painter.LineTo(endPoint);
                    }
                    dashRemain += patternRealized;

                    if (dashDistanceRemain > patternLength)
                    {
                        drawingDash = !drawingDash; // Flip pattern state
                    }
                    else if (dashRemain >= segmentLength) // If we are about to exit the loop
                    {
                        dashRemain -= dashDistanceRemain; // Ensure dashRemain is rolled back to be consumed in the next segment
                        break;
                    }
                }
                dashRemain -= segmentLength;
                previousPoint = currentPoint;
            }
            painter.Stroke();
        }

        private static void DrawGeometryLine(
            MeshGenerationContext context,
            List<Vector2> points, float radius,
            Color firstPointColor, Color lastPointColor,
            float scale, float strokeOffset,
            [CanBeNull] Texture2D texture = null)
        {
            // scale is the spacing between instances. A value of 0 or less would never advance
            // along the line.
            if (scale <= 0f)
                return;
            // Calculate total length of the line.
            int maxCount = texture != null
                ? s_QuadVertices.Length
                : 50; // For non texture based points need to have more vertices
            int maxLength = k_MaxVertexCount / maxCount;

            float currentLength = 0f;
            Vector2 previousPoint = points[0];
            for (int i = 1; i < points.Count; i++)
            {
                Vector2 currentPoint = points[i];
                currentLength += Vector2.Distance(currentPoint, previousPoint);
                previousPoint = currentPoint;
            }
            if (currentLength <= 0f)
                return; // Guard against zero length line.
            int numIntervals = (int)(currentLength / scale); // Calculate how many texture occurrence will be inside the line
            // Recalculate scale if the scale of the texture is too small
            if (numIntervals >= maxLength) // If there are more stroke instances than max amount
            {
                scale = currentLength / maxLength; // Recalculate the stroke instance length to meet the limitation
            }
            if (scale <= 0f)
                return; // Ensure scale is greater than zero so we do not get infinite loop.

            Color startTint = firstPointColor *
                              UIElementsUtilityBridge.editorPlayModeTintColor;
            Color finalizeTint = lastPointColor *
                                 UIElementsUtilityBridge.editorPlayModeTintColor;

            // A positive offset pushes the pattern along the path. With scale 10 and offset 3, the
            // first instance sits 13 units in.
            float remainder = -strokeOffset; // Shifts the pattern by the offset
            float currentDistance = strokeOffset;

            for (int i = 0; i < points.Count - 1; i++)
            {
                Vector2 currentPoint = points[i];
                Vector2 nextPoint = points[i + 1];
                float segmentLength = (nextPoint - currentPoint).magnitude;
                Vector2 segmentDirection = (nextPoint - currentPoint).normalized;
                // Calculate rotation for a quad that should align with the normal of the segment.
                // The quad we have is y aligned with the normal we need, so we rotate it accordingly.
                // All logic here is working in winding state where y is up.
                float start = Mathf.Atan2(segmentDirection.y, segmentDirection.x) * Mathf.Rad2Deg;
                Quaternion rotation = Quaternion.Euler(0f, 0f, start);
                // Calculate the number of quads that can be drawn on this line segment and iterate through them.
                int instanceCount = Mathf.FloorToInt((segmentLength + remainder) / scale);
                for (int instanceIdx = 0; instanceIdx < instanceCount; instanceIdx++)
                {
                    float localT = (scale - remainder + instanceIdx * scale) / segmentLength;
                    // This skips any instance whose position would fall outside the segment.
                    if (localT < 0f || localT > 1f)
                        continue;
                    float globalDistance = currentDistance + (localT * segmentLength);

                    Vector3 quadPos = Vector2.Lerp(currentPoint, nextPoint, localT);
                    // The fraction of the whole path's length picks the colour, so the gradient
                    // runs across segments rather than restarting on each one.
                    float lerpT = globalDistance / currentLength;
                    // Compute tint by lerping between firstPointColor and lastPointColor.
                    Color quadTint = Color.Lerp(startTint, finalizeTint, lerpT);
                    if (texture != null)
                    {
                        // Each quad gets its own allocation, which is why the indices stay 0..3.
                        MeshWriteData mwd = context.Allocate(s_QuadVertices.Length, s_QuadIndices.Length, texture);
                        // Fill the mesh stream with transformed vertices and indices.
                        foreach (Vertex baseVert in s_QuadVertices)
                        {
                            Vertex v = baseVert;
                            Vector3 rotatedPos = quadPos + (rotation * v.position * radius);
                            rotatedPos.z = Vertex.nearZ;
                            v.position = rotatedPos;
                            v.tint = quadTint;
                            mwd.SetNextVertex(v);
                        }
                        foreach (ushort index in s_QuadIndices)
                            mwd.SetNextIndex(index);
                    }
                    else
                    {
                        var painter = context.painter2D;
                        painter.fillColor = quadTint;
                        painter.BeginPath();
                        painter.Arc(quadPos, radius, 0f, 360f);
                        painter.Fill(FillRule.NonZero);
                    }
                }
                // Carry the leftover distance into the next segment
                remainder = (segmentLength + remainder) - (instanceCount * scale);
                currentDistance += segmentLength;
            }
        }

        public enum Stroke
        {
            Solid = 0,
            Dotted = 1,
            Dashed = 2,
        }
    }
}
