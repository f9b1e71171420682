/*
 * Draws a scaled overview of the graph view's content. It keeps a view matrix that fits the
 * content bounds into this element's own rect. The inverse of that matrix maps points back.
 * ApplyViewTransform rebuilds both matrices, moves the box that marks the graph view's visible
 * area, and raises ViewChanged. This runs only after the first layout of this element, and only
 * while the graph view reports that it is fitted. Handlers on the graph view are added when this
 * element attaches to a panel and removed when it detaches. Through them, bound and transform
 * changes on the view keep the matrices and the box current.
 */
using System;

using Controls;

using Localization;

using LogicToolkit.Editors;
using LogicToolkit.Nodes;

using UnityEngine;
using UnityEngine.UIElements;

using static LogicToolkit.Editors.NodeLayer;

namespace Metadata
{
    partial class GraphCanvas : VisualElement
    {
        public static readonly string BaseStyleClass = StringTable.GetString185();
        public static readonly string ContentStyleClass = BaseStyleClass + StringTable.GetString178();
        public static readonly string SelectionStyleClass = BaseStyleClass + StringTable.GetString186();
        public static readonly string SelectionHandleStyleClass = SelectionStyleClass + StringTable.GetString187();
        /// <summary>
        /// The smallest width and height, in content units, that the fitted frame may have. It also
        /// keeps the fit divisions away from zero.
        /// </summary>
        static readonly float MinimumFrameSize = 500f;

        GraphEditor graphEditor;

        VisualElement contentLayer;
        VisualElement groupLayer;
        VisualElement edgeLayer;
        VisualElement normalLayer;
        VisualElement selectionBox;
        VisualElement selectionHandle;

        /// <summary>
        /// Maps content coordinates to this element's coordinates. It stays identity until the
        /// first fitted layout.
        /// </summary>
        Matrix4x4 viewMatrix = Matrix4x4.identity;
        Matrix4x4 inverseViewMatrix = Matrix4x4.identity;

        public VisualElement EdgeLayer => edgeLayer;

        public bool IsLaidOut { get; private set; }

        /// <summary>
        /// True only while ViewChanged handlers run, so listeners can tell that a change came from
        /// the refit.
        /// </summary>
        public bool IsSettling { get; private set; }

        public event Action ViewChanged;

        internal GraphCanvas(GraphEditor graphEditor)
        {
            AddToClassList(BaseStyleClass);

            this.graphEditor = graphEditor;

            contentLayer = new VisualElement();
            contentLayer.AddToClassList(ContentStyleClass);
            contentLayer.StretchToParentSize();
            hierarchy.Add(contentLayer);

            // Children are drawn in the order added, so groups sit below edges, and edges sit
            // below normal nodes.
            groupLayer = new VisualElement {style = {position = Position.Absolute}};
            contentLayer.Add(groupLayer);

            edgeLayer = new VisualElement {style = {position = Position.Absolute}};
            contentLayer.Add(edgeLayer);

            normalLayer = new VisualElement {style = {position = Position.Absolute}};
            contentLayer.Add(normalLayer);

            selectionBox = new VisualElement {style = {position = Position.Absolute}};
            selectionBox.AddToClassList(SelectionStyleClass);
            // Added to the hierarchy after the content layer, so the visible-area box and the
            // manipulator on it sit above every layer.
            hierarchy.Add(selectionBox);

            selectionHandle = new VisualElement();
            selectionHandle.AddToClassList(SelectionHandleStyleClass);
            selectionBox.Add(selectionHandle);

            selectionBox.AddManipulator(new CanvasManipulator(this));

            RegisterCallback<AttachToPanelEvent>(OnAttachedToPanel);
            RegisterCallback<DetachFromPanelEvent>(OnDetachedFromPanel);
            RegisterCallback<GeometryChangedEvent>(OnGeometryChanged);
        }

        void OnAttachedToPanel(AttachToPanelEvent evt)
        {
            GraphView controller = graphEditor.GetGraphView();
            controller.AddBoundsChangedHandler(OnViewChanged);
            controller.AddTransformChangedHandler(OnSelectionChanged);
            controller.RegisterCallback<GeometryChangedEvent>(OnContentGeometryChanged);
        }

        void OnDetachedFromPanel(DetachFromPanelEvent evt)
        {
            GraphView controller = graphEditor.GetGraphView();
            controller.RemoveBoundsChangedHandler(OnViewChanged);
            controller.RemoveTransformChangedHandler(OnSelectionChanged);
            controller.UnregisterCallback<GeometryChangedEvent>(OnContentGeometryChanged);
        }

        void OnGeometryChanged(GeometryChangedEvent evt)
        {
            // This must be set before ApplyViewTransform, which returns early until the first
            // geometry pass.
            IsLaidOut = true;
            ApplyViewTransform();
        }

        void OnViewChanged()
        {
            ApplyViewTransform();
        }

        void OnSelectionChanged()
        {
            UpdateSelectionBox();
        }

        void OnContentGeometryChanged(GeometryChangedEvent evt)
        {
            UpdateSelectionBox();
        }

        /// <summary>
        /// Uses the smaller axis ratio so the whole window rect fits, and centers it in the screen
        /// rect. Example: for a screen rect of 200x100 at the origin and a window rect of 1000x1000
        /// at (-500,-500), the fit is min(0.2, 0.1) = 0.1. The window rect maps to a 100x100 rect
        /// at (50,0). The point (500,500) becomes (1000,1000), then (100,100), then (150,100).
        /// </summary>
        static Matrix4x4 ComputeFitMatrix(Rect screenRect, Rect windowRect)
        {
            float scaleX = screenRect.width / windowRect.width;
            float scaleY = screenRect.height / windowRect.height;
            float fitScale = Mathf.Min(scaleX, scaleY);
            float width = windowRect.width * fitScale;
            float height = windowRect.height * fitScale;
            Rect rect = new Rect(screenRect.center.x - width * 0.5f, screenRect.center.y - height * 0.5f, width, height);
            Vector3 scale = new Vector3(fitScale, fitScale, 1f);
            return Matrix4x4.TRS(rect.position, Quaternion.identity, scale) * Matrix4x4.TRS(-windowRect.position, Quaternion.identity, Vector3.one);
        }

        void ApplyViewTransform()
        {
            if (!IsLaidOut)
                return;

            GraphView controller = graphEditor.GetGraphView();
            if (controller.GetIsFitted())
            {
                Rect contentRect = this.contentRect;
                Rect bounds = graphEditor.GetGraphView().GetContentBounds();
                Vector2 center = bounds.center;
                // The frame is widened around the original center. A 200-wide bounds centered at x
                // = 0 becomes -250 to 250.
                if (bounds.width < MinimumFrameSize)
                {
                    bounds.xMin = center.x - MinimumFrameSize * 0.5f;
                    bounds.xMax = center.x + MinimumFrameSize * 0.5f;
                }

                if (bounds.height < MinimumFrameSize)
                {
                    bounds.yMin = center.y - MinimumFrameSize * 0.5f;
                    bounds.yMax = center.y + MinimumFrameSize * 0.5f;
                }

                viewMatrix = ComputeFitMatrix(contentRect, bounds);
                inverseViewMatrix = viewMatrix.inverse;

                UpdateSelectionBox();

                IsSettling = true;
                ViewChanged?.Invoke();
                IsSettling = false;
            }
        }

        void UpdateSelectionBox()
        {
            GraphView controller = graphEditor.GetGraphView();
            // The graph view's own rect, taken into content space and then through the view
            // matrix, gives the area of the overview that is currently on screen.
            Rect controllerRect = controller.LocalToContent(controller, new Rect(Vector2.zero, controller.layout.size));
            Rect toolbarPosition = ContentRectToScreen(controllerRect);
            selectionBox.style.left = toolbarPosition.xMin;
            selectionBox.style.top = toolbarPosition.yMin;
            selectionBox.style.width = toolbarPosition.width;
            selectionBox.style.height = toolbarPosition.height;

            // The handle shows only when the box is wider than 15 and at least 15 high.
            // StyleKeyword.Null drops the inline value so the stylesheet's display applies.
            if (toolbarPosition.width > 15 && toolbarPosition.height >= 15.0f)
            {
                selectionHandle.style.display = StyleKeyword.Null;
            }
            else
            {
                selectionHandle.style.display = DisplayStyle.None;
            }
        }

        internal VisualElement GetLayer(NodeLayer layer)
        {
            // Only the normal and group layers are served here; any other value yields null, and
            // edges go through EdgeLayer.
            switch (layer)
            {
                case Normal: return normalLayer;
                case Group: return groupLayer;
            }

            return null;
        }

        public Vector2 ContentPointToScreen(Vector2 screenPoint)
        {
            return viewMatrix.MultiplyPoint(screenPoint);
        }

        public Vector2 ScreenPointToContent(Vector2 worldPoint)
        {
            return inverseViewMatrix.MultiplyPoint(worldPoint);
        }

        public Rect ContentRectToScreen(Rect screenRect)
        {
            // Mapping min and max separately is enough, because the matrix only translates and
            // scales by a positive factor, so min stays below max.
            screenRect.min = ContentPointToScreen(screenRect.min);
            screenRect.max = ContentPointToScreen(screenRect.max);
            return screenRect;
        }

        public Rect ScreenRectToContent(Rect worldRect)
        {
            worldRect.min = ScreenPointToContent(worldRect.min);
            worldRect.max = ScreenPointToContent(worldRect.max);
            return worldRect;
        }
    }
}
