/*
 * A left-button drag on the canvas pans the graph view by turning the pointer's travel into a
 * whole-number content-space view offset.
 */
using UnityEngine;
using UnityEngine.UIElements;
using LogicToolkit;
using LogicToolkit.Editors;
using Controls;

namespace Metadata
{
	internal partial class GraphCanvas : VisualElement
	{
		private sealed partial class CanvasManipulator : MouseCaptureManipulator
		{
			private GraphCanvas canvas;
			private Vector2 mouseStart;

	        public CanvasManipulator(GraphCanvas graphCanvas)
	        {
	            canvas = graphCanvas;
	            base.activators.Add(new ManipulatorActivationFilter
	            {
	                button = MouseButton.LeftMouse,
	            });
	        }

			protected override void OnMouseDown(MouseDownEvent evt)
	        {
	            mouseStart = evt.localMousePosition;
	            evt.StopPropagation();
	        }

			protected override void OnMouseMove(MouseMoveEvent evt)
			{
				// The offset is the pointer's travel since the press plus the target's layout
				// position. Example: a press at (5,5), a move to (25,15) and a layout at (100,0)
				// give (120,10) before conversion.
				var position = evt.localMousePosition - mouseStart + base.target.layout.position;
				var editor = canvas.graphEditor;
				var view = editor.GetGraphView();
				position = canvas.ScreenPointToContent(position);
				// The casts cut toward zero, so 12.9 becomes 12 and -3.7 becomes -3.
				position.x = (int)position.x;
				position.y = (int)position.y;
				view.SetViewOffset(position);
				// When the play state is anything but Stopped, panning also passes false to the
				// editor's user settings value.
				if(editor.GetNodeGraph().PlayState != PlayState.Stopped)
				{
					editor.SetUserSettingsValue(false);
				}
			}
		}
	}
}
