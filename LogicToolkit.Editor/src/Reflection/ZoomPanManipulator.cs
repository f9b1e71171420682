/*
 * The graph is panned through a caller-supplied Action<Vector2>. Wheel scrolling pans by the
 * scaled wheel delta unless the action key is held, the mouse is captured, or the wheel is over a
 * ScrollView that can scroll. An Alt+left drag or a middle drag pans by the negated mouse delta,
 * with mouse jumping on and a style class added until deactivation.
 */
using System;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;
using Localization;
using Controls;
using LogicToolkit.Editors;
using Metadata;

namespace Reflection
{
	internal sealed partial class ZoomPanManipulator : MouseCaptureManipulator
	{
			private readonly float wheelScale;
			private readonly Action<Vector2> panHandler;

			/// <summary>
			/// The mode is passed to the base as both trickle-down and bubble. OnMouseDown then
			/// filters by propagation phase.
			/// </summary>
			public ZoomPanManipulator(Action<Vector2> onPan) : base(TrickleDownMode.Both)
			{
				wheelScale = 20f;
				panHandler = onPan;
				base.activators.Add(new ManipulatorActivationFilter
				{
					button = MouseButton.LeftMouse,
					modifiers = EventModifiers.Alt,
				});
				base.activators.Add(new ManipulatorActivationFilter
				{
					button = MouseButton.MiddleMouse,
				});
			}

			protected override void RegisterCallbacksOnTarget()
			{
				base.RegisterCallbacksOnTarget();
				base.target.RegisterCallback<WheelEvent>(OnWheel);
			}

			protected override void UnregisterCallbacksFromTarget()
			{
				base.UnregisterCallbacksFromTarget();
				base.target.UnregisterCallback<WheelEvent>(OnWheel);
			}

	        private void OnWheel(WheelEvent evt)
			{
				if(evt.actionKey || MouseCaptureController.IsMouseCaptured())
				{
					return;
				}
	            // When the wheel hits a child inside a ScrollView whose content is taller than its
	            // viewport, the event is left for that ScrollView.
	            if(evt.target != base.target)
				{
					var element = evt.target as VisualElement;
					var scrollView = element.GetFirstOfType<ScrollView>();
					if(scrollView != null)
					{
						var localPosition = ((VisualElement)evt.currentTarget).ChangeCoordinatesTo(element, evt.localMousePosition);
						if(element.layout.Contains(localPosition))
						{
							// Example: a content height of 400 and a view height of 300 give 100 >
							// 0, so the wheel scrolls the list and not the graph.
							var canScroll = scrollView.contentContainer.layout.height - scrollView.layout.height > 0.0f;
							if(canScroll)
							{
								return;
							}
						}
					}
				}
				var delta = (Vector2) evt.delta;
				// Example: a wheel delta of (0,3) is scaled by 20 and pans by (0,60).
				panHandler?.Invoke(delta * wheelScale);
	            evt.StopPropagation();
			}

			protected override void OnMouseDown(MouseDownEvent evt)
			{
				// In the trickle-down phase only the middle button (2) goes on. An Alt+left press
				// is handled in the bubble phase.
				if(evt.propagationPhase == PropagationPhase.TrickleDown && evt.button != 2)
				{
					return;
				}
				// Mouse jumping lets the drag continue past the screen edges. OnDeactivate turns
				// it off again.
				EditorGUIUtility.SetWantsMouseJumping(1);
				target.AddToClassList(StringTable.GetString591());
	            evt.StopPropagation();
			}

			protected override void OnMouseMove(MouseMoveEvent evt)
			{
	            panHandler?.Invoke(-evt.mouseDelta);
	            evt.StopPropagation();
			}

			protected override void OnDeactivate()
			{
				base.OnDeactivate();
				// The class added on press is removed here, so it only marks the time of the drag.
				target.RemoveFromClassList(StringTable.GetString591());
				EditorGUIUtility.SetWantsMouseJumping(0);
			}
		}
}
