/*
 * Dragging a node moves every selected node, with optional grid snapping. A press inside the
 * node's content rect updates the selection. Without the action key and with nodes selected, the
 * press records a content-space drag offset, collects the moving nodes using the Alt and Shift
 * flags, starts edge scrolling and subscribes to view transform changes. Pointer moves and
 * transform changes pass the content position minus that offset to MoveSelectedNodes. Shift
 * controls snapping through snapState, Escape restores the node rects and ends the drag, and
 * deactivation resets the drag state.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;
using LogicToolkit.Editors;
using Metadata;
using Controls;

namespace Reflection
{
	internal partial class SelectionMoveManipulator : MouseCaptureManipulator
	{
		private Vector2 dragOffset;
		/// <summary>
		/// Off turns snapping off. Both On and InitOn snap.
		/// </summary>
		private SnapState snapState;
		/// <summary>
		/// The window-space pointer is kept so that a view transform change can move the nodes
		/// without a new mouse event.
		/// </summary>
		private Vector2 lastMousePosition;

		/// <summary>
		/// One filter for each modifier combination, so Alt and Shift chosen at press time reach
		/// CollectMovingNodes as flags.
		/// </summary>
		public SelectionMoveManipulator()
		{
			dragOffset = Vector2.zero;
			snapState = SnapState.On;
			base.activators.Add(new ManipulatorActivationFilter
			{
				button = MouseButton.LeftMouse,
			});
			base.activators.Add(new ManipulatorActivationFilter
			{
				button = MouseButton.LeftMouse,
				modifiers = EventModifiers.Alt,
			});
			base.activators.Add(new ManipulatorActivationFilter
			{
				button = MouseButton.LeftMouse,
				modifiers = EventModifiers.Shift,
			});
			base.activators.Add(new ManipulatorActivationFilter
			{
				button = MouseButton.LeftMouse,
				modifiers = EventModifiers.Alt | EventModifiers.Shift,
			});
			base.activators.Add(new ManipulatorActivationFilter
			{
				button = MouseButton.LeftMouse,
				modifiers = GraphView.GetZoomModifier(),
			});
		}

		protected override void RegisterCallbacksOnTarget()
		{
			base.RegisterCallbacksOnTarget();
			base.target.RegisterCallback<KeyDownEvent>(OnKeyDown);
			base.target.RegisterCallback<KeyUpEvent>(OnKeyUp);
		}

		protected override void UnregisterCallbacksFromTarget()
		{
			base.UnregisterCallbacksFromTarget();
			base.target.UnregisterCallback<KeyDownEvent>(OnKeyDown);
			base.target.UnregisterCallback<KeyUpEvent>(OnKeyUp);
		}

		protected override void OnMouseDown(MouseDownEvent evt)
		{
			// Only NodeElement targets are handled. Any other target lets the press pass through
			// without stopping it.
			if(!(base.target is NodeElement node))
			{
				return;
			}
			lastMousePosition = evt.mousePosition;
			// InitOn marks a new drag begun with Shift held. Only the On state is turned off when
			// Shift is pressed, so a Shift held from the press keeps snapping on.
			snapState = evt.shiftKey ? SnapState.InitOn : SnapState.On;
			var view = node.Canvas;
			var contentRect = node.GetContentRect();
			contentRect = view.ContentToLocal(base.target, contentRect);
			// Presses outside the node's content rect, converted into the target's local space,
			// are left for other handlers.
			if(!contentRect.Contains(evt.localMousePosition))
			{
				return;
			}
			// With the action key held, only the selection call happens and no drag is set up.
			view.ToggleNodeSelection(node, evt.actionKey);
			if(!evt.actionKey && view.GetSelectedNodeCount() > 0)
			{
				// Example: a press at content (200,80) and a pointer later at (230,95) pass
				// (30,15) to MoveSelectedNodes.
				dragOffset = view.LocalToContent(base.target, evt.localMousePosition);
				view.CollectMovingNodes(evt.altKey, evt.shiftKey, true);
				view.BeginEdgeScroll();
				view.AddTransformChangedHandler(new Action(OnViewTransformChanged));
			}
			// Propagation is stopped for any press inside the content rect, whether or not a drag
			// started.
			evt.StopPropagation();
		}

		private void OnViewTransformChanged()
		{
			var node = base.target as NodeElement;
			var view = node.Canvas;
			// The stored window position is converted with WorldToContent here, while OnMouseMove
			// uses the event's local position.
			var position = view.WorldToContent(lastMousePosition);
			view.MoveSelectedNodes(position - dragOffset, snapState != SnapState.Off);
		}

		protected override void OnMouseMove(MouseMoveEvent evt)
		{
			lastMousePosition = evt.mousePosition;
			var node = (NodeElement)base.target;
			var view = node.Canvas;
			var position = view.LocalToContent(base.target, evt.localMousePosition);
			view.MoveSelectedNodes(position - dragOffset, snapState != SnapState.Off);
			evt.StopPropagation();
		}

		protected override void OnDeactivate()
		{
			base.OnDeactivate();
			if(!(base.target is NodeElement node))
			{
				return;
			}
			var view = node.Canvas;
			// ResetDragState runs on every deactivation, including the one after Escape.
			view.ResetDragState();
			view.RemoveTransformChangedHandler(new Action(OnViewTransformChanged));
			view.EndEdgeScroll();
		}

		private void OnKeyDown(KeyDownEvent evt)
		{
			// Keys only matter while the manipulator is active.
			if(!IsActive())
			{
				return;
			}
			// Key repeats keep reporting shiftKey, so snapping stays Off for as long as Shift is
			// held.
			if(evt.shiftKey && snapState == SnapState.On)
			{
				snapState = SnapState.Off;
			}
			if(evt.keyCode != KeyCode.Escape)
			{
				return;
			}
			var node = (NodeElement)base.target;
			var view = node.Canvas;
			// On Escape the nodes go back to their saved rects before capture ends, and
			// OnDeactivate then resets the drag state.
			view.RestoreNodeRects();
			EndCapture();
			evt.StopPropagation();
		}

		private void OnKeyUp(KeyUpEvent evt)
		{
			// Any key up without Shift held returns snapping to On, including from InitOn.
			if(!evt.shiftKey)
			{
				snapState = SnapState.On;
			}
		}
	}
}
