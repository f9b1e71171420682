/*
 * Toolbar under the graph that shows the current zoom as a whole percentage, with buttons to zoom
 * in or out to the next tenth, reset to 1, and frame the content. The reset button is shown only
 * while the zoom differs from 1. UpdateState is subscribed to the graph view's scale changes while
 * the toolbar is attached to a panel and unsubscribed on detach. Button labels and tooltips come
 * from StringTable and are passed through L10n.Tr.
 */
using Localization;
using UnityEngine;
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine.UIElements;

namespace Metadata
{
    class ZoomToolbar : Toolbar
    {
        GraphView graphView;
        TextElement text;
        ToolbarButton resetZoom;

        public ZoomToolbar(GraphView aGraphView)
        {
            graphView = aGraphView;

            // Icon
            Image icon = new Image { image = UnityEditor.EditorGUIUtility.FindTexture(StringTable.GetString256()), scaleMode = ScaleMode.ScaleToFit };
            Add(icon);

            // Text
            text = new TextElement { style = { unityTextAlign = TextAnchor.MiddleLeft } };
            Add(text);

            // Spacer
            ToolbarSpacer spacer = new ToolbarSpacer { flex = true };
            Add(spacer);

            // Hidden at first; UpdateState at the end of the constructor decides whether it shows.
            resetZoom = new ToolbarButton(OnResetZoomClick)
            {
                text = L10n.Tr(StringTable.GetString257()),
                style = { display = DisplayStyle.None }
            };
            resetZoom.AddToClassList(StringTable.GetString43());
            Add(resetZoom);

            var plusZoom = new ToolbarButton(OnPlusZoomClick)
            {
                tooltip = L10n.Tr(StringTable.GetString258())
            };
            plusZoom.AddToClassList(StringTable.GetString43());
            plusZoom.Add(new Image() { image = UnityEditor.EditorGUIUtility.FindTexture(StringTable.GetString259()) });
            Add(plusZoom);

            var minusZoom = new ToolbarButton(OnMinusZoomClick)
            {
                tooltip = L10n.Tr(StringTable.GetString260())
            };
            minusZoom.AddToClassList(StringTable.GetString43());
            minusZoom.Add(new Image() { image = UnityEditor.EditorGUIUtility.FindTexture(StringTable.GetString261()) });
            Add(minusZoom);

            var frameZoom = new ToolbarButton(OnFrameZoomClick)
            {
                text = L10n.Tr(StringTable.GetString262())
            };
            frameZoom.AddToClassList(StringTable.GetString43());
            Add(frameZoom);

            RegisterCallback<AttachToPanelEvent>(AttachedToPanel);
            RegisterCallback<DetachFromPanelEvent>(UnregisterValueChangeCallback);

            UpdateState();
        }

        void OnResetZoomClick()
        {
            // Zooms around the view center so the visible middle stays in place.
            graphView.SetZoomAt(graphView.GetViewCenter(), 1.0f);
        }

        void OnPlusZoomClick()
        {
            var zoom = graphView.GetScale().x;
            // Rounds down to a tenth, then adds one tenth: 1.25 gives 12 + 1 = 13, so 1.3; 1.0
            // gives 1.1.
            zoom = (Mathf.FloorToInt(zoom * 10.0f) + 1) / 10.0f;
            graphView.SetZoomAt(graphView.GetViewCenter(), zoom);
        }

        void OnMinusZoomClick()
        {
            var zoom = graphView.GetScale().x;
            // Rounds up to a tenth, then subtracts one tenth: 1.25 gives 13 - 1 = 12, so 1.2; 1.0
            // gives 0.9.
            zoom = (Mathf.CeilToInt(zoom * 10.0f) - 1) / 10.0f;
            graphView.SetZoomAt(graphView.GetViewCenter(), zoom);
        }

        void OnFrameZoomClick()
        {
            graphView.ZoomToContent();
        }

        void AttachedToPanel(AttachToPanelEvent evt)
        {
            // Removing first means a second attach without a detach does not register the handler
            // twice.
            graphView.RemoveScaleChangedHandler(UpdateState);

            graphView.AddScaleChangedHandler(UpdateState);
        }

        void UnregisterValueChangeCallback(DetachFromPanelEvent evt)
        {
            graphView.RemoveScaleChangedHandler(UpdateState);
        }

        void UpdateState()
        {
            var zoom = graphView.GetScale().x;
            // Truncates rather than rounds: a zoom of 0.756 shows 75, followed by the table's
            // suffix.
            text.text = Mathf.FloorToInt(zoom * 100).ToString() + StringTable.GetString263();
            // Approximately tolerates float error, so a zoom stepped back to 1 still hides the
            // reset button.
            resetZoom.style.display = Mathf.Approximately(zoom, 1.0f) ? DisplayStyle.None : DisplayStyle.Flex;
        }
    }
}
