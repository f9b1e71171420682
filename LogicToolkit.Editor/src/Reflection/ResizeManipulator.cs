/*
 * A left-button drag resizes a node from the edge or edges in its ResizeDirection flags. The press
 * records the pointer, the node's start bounds and the start point in content space, then starts
 * edge scrolling and subscribes to view transform changes. Every pointer move or transform change
 * recomputes the bounds from the content-space delta, clamps them to the content limits and the
 * node's minimum size, and snaps them to the grid. Deactivation removes the handler and stops edge
 * scrolling.
 */
using System;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;
using LogicToolkit.Editors;
using Metadata;
using Controls;

namespace Reflection
{
	internal partial class ResizeManipulator : MouseCaptureManipulator
	{
		private readonly NodeElement targetNode;
		private readonly ResizeDirection resizeDirection;
		/// <summary>
		/// The position is kept in window coordinates so that it can be converted to content again
		/// after the view moves under a still pointer.
		/// </summary>
		private Vector2 mousePosition;
		private RectInt startBounds;
		private Vector2Int startPosition;

		public ResizeManipulator(NodeElement node, ResizeDirection direction)
		{
			base.activators.Add(new ManipulatorActivationFilter
			{
				button = MouseButton.LeftMouse,
			});
	        targetNode = node;
	        resizeDirection = direction;
		}

		protected override void OnMouseDown(MouseDownEvent evt)
		{
			var view = targetNode.Canvas;
	        mousePosition = evt.mousePosition;
	        startBounds = targetNode.GetLayoutBounds();
	        // Later deltas are measured from this content-space point, so zoom and scroll changes
	        // are included in them.
	        startPosition = Vector2Int.RoundToInt(view.WorldToContent(mousePosition));
	        view.ToggleNodeSelection(targetNode, false);
	        evt.StopPropagation();
	        view.BeginEdgeScroll();
			// While edge scrolling moves the view, this handler reruns the resize with the last
			// pointer position.
			view.AddTransformChangedHandler(new Action(OnViewTransformChanged));
		}

	    private void OnViewTransformChanged()
	    {
	        UpdateResize();
	    }

		private void UpdateResize()
		{
			var view = targetNode.Canvas;
	        var current = Vector2Int.RoundToInt(view.WorldToContent(mousePosition));
			var bounds = targetNode.GetLayoutBounds();
			var delta = current - startPosition;
			// A minimum size of Auto counts as 0.
			var minWidth = targetNode.resolvedStyle.minWidth == StyleKeyword.Auto ? 0 : Mathf.RoundToInt(targetNode.resolvedStyle.minWidth.value);
			var minHeight = targetNode.resolvedStyle.minHeight == StyleKeyword.Auto ? 0 : Mathf.RoundToInt(targetNode.resolvedStyle.minHeight.value);
			// Each flag is tested on its own, so a corner direction that combines two flags moves
			// two edges.
			if((resizeDirection & ResizeDirection.Top) == ResizeDirection.Top)
			{
				// Example: a start yMin of 100, a delta of -30, a yMax of 300 and a minimum height
				// of 50 give Clamp(70, limit, 250) = 70, which is then snapped.
				bounds.yMin = GridBackground.SnapToGrid(Mathf.Clamp(startBounds.yMin + delta.y, (int)GraphView.ContentLimits.yMin, bounds.yMax - minHeight));
			}
			if((resizeDirection & ResizeDirection.Bottom) == ResizeDirection.Bottom)
			{
				// The bottom edge uses yMin after any top change above, so the minimum height is
				// kept from the new top edge.
				bounds.yMax = GridBackground.SnapToGrid(Mathf.Clamp(startBounds.yMax + delta.y, bounds.yMin + minHeight, (int)GraphView.ContentLimits.yMax));
			}
			if((resizeDirection & ResizeDirection.Left) == ResizeDirection.Left)
			{
				bounds.xMin = GridBackground.SnapToGrid(Mathf.Clamp(startBounds.xMin + delta.x, (int)GraphView.ContentLimits.xMin, bounds.xMax - minWidth));
			}
			if((resizeDirection & ResizeDirection.Right) == ResizeDirection.Right)
			{
				// The right edge is likewise clamped against xMin after any left change.
				bounds.xMax = GridBackground.SnapToGrid(Mathf.Clamp(startBounds.xMax + delta.x, bounds.xMin + minWidth, (int)GraphView.ContentLimits.xMax));
			}
	        targetNode.SetLayoutBounds(bounds);
		}

		protected override void OnMouseMove(MouseMoveEvent evt)
		{
			mousePosition = evt.mousePosition;
			UpdateResize();
			evt.StopPropagation();
		}

		protected override void OnDeactivate()
		{
			base.OnDeactivate();
			var view = targetNode.Canvas;
			// Deactivation undoes what the press set up: the transform handler and edge scrolling.
			view.RemoveTransformChangedHandler(new Action(OnViewTransformChanged));
			view.EndEdgeScroll();
		}
	}
}
