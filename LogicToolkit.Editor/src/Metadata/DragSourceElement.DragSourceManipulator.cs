/*
 * A drag on this element starts an editor drag-and-drop, and a click without enough movement flips
 * its toggle instead. The press records the local pointer position. Once the pointer moves far
 * enough, the move handler reads the node component and index from the ancestors, queues them as a
 * pending job, starts the drag with the title label text, and ends capture.
 */
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;
using LogicToolkit.Editors;
using PropertyDrawers;

namespace Metadata
{
	internal partial class DragSourceElement : VisualElement
	{
		private partial class DragSourceManipulator : Controls.MouseCaptureManipulator
		{
			/// <summary>
			/// The pointer must travel more than this many local pixels from the press point before
			/// a drag starts. The static constructor sets it to 6.
			/// </summary>
			private readonly static float dragThreshold;

			private Vector2 mouseDownPosition;

			static DragSourceManipulator() => dragThreshold = 6f;

			public DragSourceManipulator()
			{
				base.activators.Add(new ManipulatorActivationFilter
				{
					button = MouseButton.LeftMouse,
				});
				// A second filter lets the same left press also start a drag while the graph
				// view's zoom modifier is held.
				base.activators.Add(new ManipulatorActivationFilter
				{
					button = MouseButton.LeftMouse,
					modifiers = GraphView.GetZoomModifier(),
				});
			}

			protected override void OnMouseDown(MouseDownEvent evt)
			{
				mouseDownPosition = evt.localMousePosition;
				evt.StopPropagation();
			}

			protected override void OnMouseMove(MouseMoveEvent evt)
			{
				// Example: a press at (10,10) and a move to (14,14) gives a distance of about
				// 5.66, so no drag starts yet. A move to (15,15) gives about 7.07 and starts the
				// drag.
				if(Vector2.Distance(mouseDownPosition, evt.localMousePosition) > dragThreshold)
				{
					var selector = base.target.GetFirstAncestorOfType<NodeComponentSelector>();
					NodeComponentElement component;
					int index;
					if(selector != null)
					{
						component = selector.Component;
						index = selector.SelectedIndex;
					}
					else
					{
						component = base.target.GetFirstAncestorOfType<NodeComponentElement>();
						// -1 means no selector index applies, because the element sits directly
						// under a component.
						index = -1;
					}
					var source = (DragSourceElement)base.target;
					// PrepareStartDrag runs first, then the job is queued, then StartDrag is
					// called.
					DragAndDrop.PrepareStartDrag();
					PendingJob.Queue(component, index);
					DragAndDrop.StartDrag(source.titleLabel.text);
					EndCapture();
				}
				evt.StopPropagation();
			}

			protected override void OnMouseUp(MouseUpEvent evt)
			{
				base.OnMouseUp(evt);
				var source = (DragSourceElement)base.target;
				// On release, the toggle value is set to the opposite of its current value.
				source.SetToggleValue(!source.GetToggleValue());
			}
		}
	}
}
