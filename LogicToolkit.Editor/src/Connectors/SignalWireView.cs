/*
 * Colors a signal wire in the graph editor by its live signal state and whether it is active.
 * Attaching a wire copies its current state and active flag, then subscribes to batched state
 * updates and active-flag updates; removing it unsubscribes the same handlers. Each batch handler
 * reads only the last two entries. It stores the newest value and may set an intermediate color
 * from the second-to-last entry. RefreshGraphView then works out the final color: white when play
 * is stopped, otherwise gray, red or green by state, with alpha 0.5 when inactive. That color is
 * either applied at once or faded in from the previous one.
 */
using App.Blackboard.Data;
using Controls;
using LogicToolkit;
using LogicToolkit.StateMachines;
using Reflection;
using System.Collections.Generic;
using UnityEngine;

namespace Connectors
{
    [WireEditor(typeof(SignalWire))]
    internal class SignalWireView : PortTooltipController
    {
        /// <summary>
        /// Last signal state taken from the wire; set when the wire is attached and advanced by
        /// UpdateState.
        /// </summary>
        private SignalState state;
        /// <summary>
        /// Active flag of the wire; while false, every color chosen here gets alpha 0.5.
        /// </summary>
        private bool isOpen;
        /// <summary>
        /// Current display color; RefreshGraphView also uses it as the start point of a fade.
        /// </summary>
        private Color color = Color.white;

        protected override void OnWireChanged(Wire builder)
        {
            if (builder is SignalWire wire)
            {
                state = wire.GetState;
                isOpen = wire.IsActive;
                // OnWireRemoved passes these same method groups to unsubscribe, so the handlers
                // given here and there have to stay matched.
                SignalWireEvents.SubscribeSignals(wire, UpdateState);
                BoolListenerRegistry.SubscribeToBools(wire, UpdateIsActive);
            }
        }

        protected override void OnWireRemoved(Wire builder)
        {
            if (builder is SignalWire wire)
            {
                SignalWireEvents.UnsubscribeSignals(wire, UpdateState);
                BoolListenerRegistry.UnsubscribeFromBools(wire, UpdateIsActive);
            }
        }

        private void UpdateState(List<SignalState> states)
        {
            var changed = false;
            var prev = state;

            // Only the last two entries are examined: for a batch of 5 states, i starts at 3, and
            // for a batch of 1 it starts at 0. An empty batch skips the loop and leaves everything
            // unchanged.
            var i = Mathf.Max(states.Count - 2, 0);
            for (; i < states.Count; i++)
            {
                var value = states[i];
                if (state == value)
                    continue;
                state = value;

                // Only a change at the second-to-last entry sets a color here; the final entry's
                // color is left to RefreshGraphView. Example: state Unset and batch [Off, On].
                // Index 0 sets state Off and color red, index 1 sets state On without touching the
                // color, and the refresh then makes the wire green.
                if (i != states.Count - 1)
                {
                    switch (state)
                    {
                        case SignalState.Unset:
                            color = Color.gray;
                            break;
                        case SignalState.Off:
                            color = Color.red;
                            break;
                        case SignalState.On:
                            color = Color.green;
                            break;
                    }

                    if (!isOpen)
                        color.a = 0.5f;
                }

                changed = true;
            }

            if (changed)
            {
                // A refresh is skipped only while a fade runs and the net state is unchanged.
                // Example: prev On and batch [Off, On] leaves state equal to prev, so the running
                // fade carries on.
                if (!IsColorFading() || prev != state)
                {
                    RefreshGraphView();
                }
            }
        }

        private void UpdateIsActive(List<bool> isActiveAll)
        {
            var changed = false;
            var prevActive = isOpen;

            // Same two-entry window as UpdateState: for a batch of 4 flags, i starts at 2.
            var i = Mathf.Max(isActiveAll.Count - 2, 0);
            for (; i < isActiveAll.Count; i++)
            {
                var value = isActiveAll[i];
                if (isOpen == value)
                    continue;
                isOpen = value;

                // A change at the second-to-last entry adjusts only the alpha of the existing
                // color; the final flag is left to RefreshGraphView.
                if (i != isActiveAll.Count - 1)
                {
                    if (!isOpen)
                        color.a = 0.5f;
                    else
                        color.a = 1;
                }
                changed = true;
            }

            if (changed)
            {
                // Skips the refresh only when a fade is running and the flag ended the batch where
                // it started.
                if (!IsColorFading() || prevActive != isOpen)
                {
                    RefreshGraphView();
                }
            }
        }

        protected override void RefreshGraphView()
        {
            var oldColor = color;

            // isDirty marks a color to apply at once. Unset (gray) is the one case that leaves it
            // false, so only gray is faded in from the old color.
            var isDirty = false;
            // In the stopped play state the wire is plain white whatever its signal state or
            // active flag.
            if (CurrentGraph.PlayState == PlayState.Stopped)
            {
                color = Color.white;
                isDirty = true;
            }
            else
            {
                switch (state)
                {
                    case SignalState.Unset:
                        {
                            color = Color.gray;
                        }
                        break;
                    case SignalState.Off:
                        {
                            color = Color.red;
                            isDirty = true;
                        }
                        break;
                    case SignalState.On:
                        {
                            color = Color.green;
                            isDirty = true;
                        }
                        break;
                }

                if (!isOpen)
                    color.a = 0.5f;
            }

            // Any fade still running is stopped before the new color is applied or a new fade
            // begins, so two fades never overlap.
            StopColorFade();

            if (isDirty)
            {
                // Stopped, Off and On colors go straight onto the wire's accent color without a
                // fade.
                DragWire.AccentColor = color;
            }
            else
            {
                StartColorFade(oldColor, color);
            }
        }
    }
}
