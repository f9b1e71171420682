/*
 * Shows the live value of a data wire's source port while a graph is playing. RefreshGraphView is
 * driven by the wire events subscribed in OnWireChanged. When the graph is stopped or the source
 * port has no value, it clears the accent fade and discards the floating ValueView; otherwise it
 * fades the wire and shows or rebinds the view. If the dragged wire is hidden at that moment, a
 * flag defers the update until OnHoverStateChanged runs in play mode. While the view is on a
 * panel, layout and geometry callbacks keep it centred on the wire's midpoint.
 */
using LogicToolkit;
using Metadata;
using PropertyDrawers;
using Reflection;
using UnityEngine;
using UnityEngine.UIElements;

namespace Connectors
{
    [WireEditor(typeof(DataWire))]
    class DataWireValueController : PortTooltipController
    {
        /// <summary>
        /// Floating value view, created lazily on the first value and set to null whenever the
        /// graph stops or the port loses its value, so the next value builds a fresh one.
        /// </summary>
        ValueView portGetter;

        protected override void OnWireChanged(Wire wire)
        {
            if (wire is DataWire dataWire)
            {
                DataWireEventBinder.Subscribe(dataWire, RefreshGraphView);
            }
        }

        /// <summary>
        /// Unsubscribes the same RefreshGraphView delegate registered in OnWireChanged, so a
        /// removed wire no longer drives refreshes.
        /// </summary>
        protected override void OnWireRemoved(Wire wire)
        {
            if (wire is DataWire dataWire)
            {
                DataWireEventBinder.Unsubscribe(dataWire, RefreshGraphView);
            }
        }

        /// <summary>
        /// Creates the view on first use, absolutely positioned so it can float over the wire, and
        /// rebinds it to the given port on every call.
        /// </summary>
        void OnDataWireInputFieldValueChanged(IOutputDataPort portGetter)
        {
            if (this.portGetter == null)
            {
                this.portGetter = new ValueView()
                {
                    style = 
                    {
                        position = Position.Absolute
                    }
                };
                // These handlers are registered only at creation, because the view is reused until
                // it is discarded.
                this.portGetter.RegisterCallback<AttachToPanelEvent>(OnPortGetterAttachToPanel);
                this.portGetter.RegisterCallback<DetachFromPanelEvent>(OnPortGetterDetachFromPanel);
                this.portGetter.RegisterCallback<GeometryChangedEvent>(OnPortGetterGeometryChanged);
                DragWire.Add(this.portGetter);
            }
            this.portGetter.BindValue(portGetter as IValueGetter);
        }

        internal override void OnHoverStateChanged(bool playMode)
        {
            base.OnHoverStateChanged(playMode);
            if (!playMode)
                return;

            // Only replays an update deferred while the wire was hidden; the flag is cleared first
            // so the replay happens once.
            if (!isDataWirePortGetterPositionChanged)
                return;

            isDataWirePortGetterPositionChanged = false;
            if (CurrentWire is DataWire dataWire && dataWire.GetSourceOutputPort() is IOutputDataPort portGetter && portGetter.HasValue)
            {
                OnDataWireInputFieldValueChanged(portGetter);
            }
        }
        
        protected override void RefreshGraphView()
        {
            if (CurrentGraph == null)
            {
                return;
            }
            
            // Stopped graph: reset the wire to white and drop the value view and any pending
            // deferred update.
            if (CurrentGraph.PlayState == PlayState.Stopped)
            {
                StopColorFade();
                DragWire.AccentColor = Color.white;
                portGetter?.RemoveFromHierarchy();
                portGetter = null;
                isDataWirePortGetterPositionChanged = false;
            }
            else if (CurrentWire is DataWire dataWire)
            {
                if (dataWire.GetSourceOutputPort() is IOutputDataPort outputPort && outputPort.HasValue)
                {
                    StartColorFade(Color.gray, Color.white);
                    // A hidden wire cannot position the view yet, so the update waits for the next
                    // hover change in play mode.
                    if (DragWire.visible)
                        OnDataWireInputFieldValueChanged(outputPort);
                    else
                        isDataWirePortGetterPositionChanged = true;
                }
                else
                {
                    StopColorFade();
                    DragWire.AccentColor = Color.gray;
                    portGetter?.RemoveFromHierarchy();
                    portGetter = null;
                    isDataWirePortGetterPositionChanged = false;
                }
            }
        }

        /// <summary>
        /// Set when a value arrived while DragWire was invisible; consumed and cleared by
        /// OnHoverStateChanged, and reset whenever the view is discarded.
        /// </summary>
        bool isDataWirePortGetterPositionChanged = false;

        /// <summary>
        /// Position tracking hooks exist only while the view is on a panel and are removed
        /// symmetrically on detach, so repeated attach cycles do not stack handlers.
        /// </summary>
        void OnPortGetterAttachToPanel(AttachToPanelEvent evt)
        {
            DragWire.LayoutCompleted += UpdatePortGetterPosition;
            DragWire.RegisterCallback<GeometryChangedEvent>(OnVisualWireGeometryChanged);
        }

        void OnPortGetterDetachFromPanel(DetachFromPanelEvent evt)
        {
            DragWire.LayoutCompleted -= UpdatePortGetterPosition;
            DragWire.UnregisterCallback<GeometryChangedEvent>(OnVisualWireGeometryChanged);
        }

        void OnVisualWireGeometryChanged(GeometryChangedEvent evt)
        {
            UpdatePortGetterPosition();
        }
        
        void UpdatePortGetterPosition()
        {
            if (portGetter == null)
            {
                return;
            }
            // Midpoint in graph view space, converted into the view parent's space, then shifted
            // by half the resolved size: start (0,0) and end (100,40) give (50,20); if the
            // conversion leaves it unchanged, a 30x10 view gets left 35 and top 15.
            var center = (DragWire.EndPoint + DragWire.StartPoint) / 2;
            var graphView = EditorGraph.GetGraphView();
            center = graphView.ChangeCoordinatesTo(portGetter.parent, center);
            portGetter.style.left = center.x - portGetter.resolvedStyle.width / 2;
            portGetter.style.top = center.y - portGetter.resolvedStyle.height / 2;
        }

        /// <summary>
        /// The view's own size change also re-centres it, because its resolved width and height
        /// feed the offset.
        /// </summary>
        void OnPortGetterGeometryChanged(GeometryChangedEvent evt)
        {
            UpdatePortGetterPosition();
        }
    }
}
