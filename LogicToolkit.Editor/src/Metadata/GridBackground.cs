/*
 * Draws the grid behind the graph view as a non-interactive element. The owner pushes the visible
 * content rect and zoom scale through the setters, and each change requests a repaint. On repaint,
 * lines are stroked at every GridSpacing step of content space, mapped into local space by the
 * graph view. Every MajorLineInterval-th line is drawn stronger, and fine lines fade out as zoom
 * drops toward the view's minimum. Line colors start from the static defaults and can be
 * overridden by custom USS properties, which are resolved whenever styles change.
 */
namespace Metadata
{
    using Controls;
    using Localization;
    using UnityEditor;
    using UnityEngine;
    using UnityEngine.UIElements;
    using LogicToolkit.UnityEditorBridge.UIElements;

    internal sealed partial class GridBackground : VisualElement
    {
        /// <summary>
        /// Every tenth grid index is a major line. At 10 units of spacing, that is one major line
        /// every 100 content units.
        /// </summary>
        public static readonly int MajorLineInterval = 10;

        public static readonly float GridSpacing = 10f;

        /// <summary>
        /// These are the fallback colors used until, or unless, custom style properties override
        /// them through the bindings below.
        /// </summary>
        static readonly Color solidLineColor = new Color(0.5f, 0.5f, 0.5f, 0.5f);
        static readonly Color gridLineColor = new Color(0.5f, 0.5f, 0.5f, 0.18f);

        readonly ColorStyleBinding gridLineColorStyle;
        readonly ColorStyleBinding solidLineColorStyle;

        /// <summary>
        /// This is the visible region in graph content coordinates. The draw loops pick the range
        /// of grid indices from it.
        /// </summary>
        Rect m_BackgroundRect;

        // Current zoom scaling of the grid.
        private GraphView graphView;
        float m_Scale;

        public Rect GetViewRect() => m_BackgroundRect;

        /// <summary>
        /// Equal values return early, so repeated calls with an unchanged rect cause no extra
        /// repaint.
        /// </summary>
        public void SetViewRect(Rect value)
        {
            if (m_BackgroundRect == value)
                return;
            m_BackgroundRect = value;
            MarkDirtyRepaint();
        }

        public float GetZoomScale() => m_Scale;

        public void SetZoomScale(float value)
        {
            if (m_Scale == value)
                return;
            m_Scale = value;
            MarkDirtyRepaint();
        }

        public GridBackground(GraphView graphView)
        {
            m_Scale = 1.0f;
            gridLineColorStyle = new ColorStyleBinding(StringTable.GetString183())
            {
                DefaultValue = gridLineColor
            };
            solidLineColorStyle = new ColorStyleBinding(StringTable.GetString182())
            {
                DefaultValue = solidLineColor
            };
            this.graphView = graphView;
            // With picking ignored, pointer events pass through to the elements beneath, so the
            // grid never takes clicks from the graph.
            pickingMode = PickingMode.Ignore;
            RegisterCallback<CustomStyleResolvedEvent>(OnCustomStyleResolved);
            generateVisualContent += OnGenerateVisualContent;
        }

        /// <summary>
        /// Floors to the multiple of GridSpacing at or below the input. The int is divided as a
        /// float, so 27 gives 20 and -3 gives -10, not 0.
        /// </summary>
        public static int SnapToGrid(int pos)
        {
            return Mathf.FloorToInt(Mathf.Floor(pos / GridSpacing) * GridSpacing);
        }
        public static Vector2Int SnapToGridPoint(Vector2Int pos)
        {
            pos.x = Mathf.FloorToInt(Mathf.Floor(pos.x / GridSpacing) * GridSpacing);
            pos.y = Mathf.FloorToInt(Mathf.Floor(pos.y / GridSpacing) * GridSpacing);
            return pos;
        }

        private void OnCustomStyleResolved(CustomStyleResolvedEvent evt)
        {
            ICustomStyle customStyle = evt.customStyle;
            solidLineColorStyle.ResolveFromStyle(customStyle);
            gridLineColorStyle.ResolveFromStyle(customStyle);
        }

        private void OnGenerateVisualContent(MeshGenerationContext mgc)
        {
            Painter2D painter2D = mgc.painter2D;
            painter2D.lineWidth = 1f;
            Rect bR = layout;

            bR.position = Vector2.zero;

            // The zoom is mapped to the range 0 to 1 and clamped there: 0 at GraphView.MinZoom and
            // 1 at a scale of 1 or above.
            var blend = Mathf.InverseLerp(GraphView.MinZoom, 1.0f, m_Scale);

            var opaqueColor = gridLineColorStyle.GetResolvedValue();
            var transparentColor = solidLineColorStyle.GetResolvedValue();

            // At blend 0, major lines use the grid-line color and fine lines are fully clear, so
            // the alpha check skips them. At blend 1, major lines use the solid-line color and
            // fine lines use the grid-line color.
            Color lineColor = Color.Lerp(opaqueColor, transparentColor, blend);
            Color fineLineColor = Color.Lerp(Color.clear, opaqueColor, blend);

            // vertical lines.
            int startX = Mathf.FloorToInt(GetViewRect().xMin / GridSpacing);
            int endX = Mathf.FloorToInt(GetViewRect().xMax / GridSpacing);

            // The index ranges end before the floor of the max edge. Example: xMin -25 and xMax
            // 103 give indices -3 through 9. C# remainder keeps the sign, so index -10 still
            // counts as major because -10 % 10 is 0.
            int startY = Mathf.FloorToInt(GetViewRect().yMin / GridSpacing);
            int endY = Mathf.FloorToInt(GetViewRect().yMax / GridSpacing);

            for (int gridIndex = startX; gridIndex < endX; ++gridIndex)
            {
                var meserlineColor = gridIndex % MajorLineInterval == 0 ? lineColor : fineLineColor;
                painter2D.strokeColor = meserlineColor * UIElementsUtilityBridge.editorPlayModeTintColor;
                // Lines whose tinted color is fully transparent are skipped without building a
                // path.
                if (painter2D.strokeColor.a <= 0)
                    continue;
                painter2D.BeginPath();
                var transVector = graphView.ContentToLocal(this, new Vector2(gridIndex * GridSpacing, 0));
                // Flooring and adding half a pixel puts the 1-pixel stroke on a pixel center, so
                // it stays one pixel wide and sharp.
                transVector.x = Mathf.Floor(transVector.x) + 0.5f;
                painter2D.MoveTo(new Vector2(transVector.x, bR.yMin));
                painter2D.LineTo(new Vector2(transVector.x, bR.yMax));
                painter2D.Stroke();
            }

            // horizontal lines.
            for (int gridIndex = startY; gridIndex < endY; ++gridIndex)
            {
                var meserlineColor = gridIndex % MajorLineInterval == 0 ? lineColor : fineLineColor;
                painter2D.strokeColor = meserlineColor * UIElementsUtilityBridge.editorPlayModeTintColor;
                if (painter2D.strokeColor.a <= 0)
                    continue;
                painter2D.BeginPath();
                var transVector = graphView.ContentToLocal(this, new Vector2(0, gridIndex * GridSpacing));
                transVector.y = Mathf.Floor(transVector.y) + 0.5f;
                painter2D.MoveTo(new Vector2(bR.xMin, transVector.y));
                painter2D.LineTo(new Vector2(bR.xMax, transVector.y));
                painter2D.Stroke();
            }
        }

    }
}
