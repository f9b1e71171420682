/*
 * Pans a view while W, A, S or D are held by calling a supplied callback with an offset on each
 * tick. Clutch shortcuts set a direction bit in moveKeys when a key begins and clear it when the
 * key ends. The first pressed key creates a scheduled tick on the target and later presses resume
 * it; releasing every key or losing focus pauses it. Key events only record the current modifiers,
 * so each tick can use the faster speed while Shift is held.
 */
using System;
using Controls;
using LogicToolkit.Editors;
using Metadata;
using UnityEditor.ShortcutManagement;
using UnityEngine;
using UnityEngine.UIElements;

namespace Reflection
{
    [ReserveModifiers(ShortcutModifiers.Shift)]
    class PanKeyboardManipulator : ShortcutContextManipulator
    {
        /// <summary>
        /// Both speeds are in pixels per second; each tick scales them by the elapsed milliseconds.
        /// </summary>
        readonly float moveInterval = 500f; //ピクセル / 秒
        readonly float fastMoveInterval = 1000f; //ピクセル / 秒
        IVisualElementScheduledItem scheduledItem;

        MoveKeys moveKeys = 0;
        EventModifiers eventModifiers = 0;

        readonly Action<Vector2> dropCallback;

        public PanKeyboardManipulator(Action<Vector2> dropCallback)
        {
            this.dropCallback = dropCallback;
        }

        protected override void RegisterCallbacksOnTarget()
        {
            base.RegisterCallbacksOnTarget();
            target.RegisterCallback<BlurEvent>(OnBlurEvent, TrickleDown.TrickleDown);
            target.RegisterCallback<KeyDownEvent>(OnKeyboardEvent);
            target.RegisterCallback<KeyUpEvent>(OnKeyboardEvent);
        }

        void OnKeyboardEvent(KeyDownEvent evt)
        {
            // Only the modifiers are kept; the direction state comes from the shortcuts.
            eventModifiers = evt.modifiers;
        }

        void OnKeyboardEvent(KeyUpEvent evt)
        {
            eventModifiers = evt.modifiers;
        }

        protected override void UnregisterCallbacksFromTarget()
        {
            base.UnregisterCallbacksFromTarget();
            target.UnregisterCallback<BlurEvent>(OnBlurEvent, TrickleDown.TrickleDown);
            target.UnregisterCallback<KeyDownEvent>(OnKeyboardEvent);
            target.UnregisterCallback<KeyUpEvent>(OnKeyboardEvent);
        }

        void OnBlurEvent(BlurEvent evt)
        {
            // Clearing every bit and pausing stops the panning when focus leaves while keys are
            // still held.
            if (scheduledItem != null)
            {
                moveKeys = MoveKeys.None;
                scheduledItem.Pause();
            }
        }

        [ClutchShortcut("Logic Toolkit/Scroll Up", typeof(PanKeyboardManipulator), KeyCode.W)]
        static void OnScrollUp(ShortcutArguments args)
        {
            // The static shortcut handler reaches the instance through args.context.
            PanKeyboardManipulator dragger = args.context as PanKeyboardManipulator;

            dragger.OnShortcut(MoveKeys.Up, args.stage);
        }

        [ClutchShortcut("Logic Toolkit/Scroll Down", typeof(PanKeyboardManipulator), KeyCode.S)]
        static void OnScrollDown(ShortcutArguments args)
        {
            PanKeyboardManipulator dragger = args.context as PanKeyboardManipulator;

            dragger.OnShortcut(MoveKeys.Down, args.stage);
        }

        [ClutchShortcut("Logic Toolkit/Scroll Left", typeof(PanKeyboardManipulator), KeyCode.A)]
        static void OnScrollLeft(ShortcutArguments args)
        {
            PanKeyboardManipulator dragger = args.context as PanKeyboardManipulator;

            dragger.OnShortcut(MoveKeys.Left, args.stage);
        }

        [ClutchShortcut("Logic Toolkit/Scroll Right", typeof(PanKeyboardManipulator), KeyCode.D)]
        static void OnScrollRight(ShortcutArguments args)
        {
            PanKeyboardManipulator dragger = args.context as PanKeyboardManipulator;

            dragger.OnShortcut(MoveKeys.Right, args.stage);
        }

        void OnShortcut(MoveKeys moveKey, ShortcutStage stage)
        {
            switch (stage)
            {
                case ShortcutStage.Begin:
                    moveKeys |= moveKey;
                    if (moveKeys != 0)
                    {
                        // The tick is created once and then reused; a later Begin only resumes it
                        // if it is paused.
                        if (scheduledItem == null)
                        {
                            scheduledItem = target.schedule.Execute(UpdateMoveByWASD).Until(() => moveKeys == 0);
                        }
                        else if (!scheduledItem.isActive)
                            scheduledItem.Resume();
                    }
                    break;

                case ShortcutStage.End:
                    moveKeys &= ~moveKey;
                    // The tick pauses only when no direction bit is left, so releasing one of two
                    // held keys keeps panning along the remaining direction.
                    if (moveKeys == MoveKeys.None)
                        scheduledItem.Pause();
                    break;
            }
        }

        private void UpdateMoveByWASD(TimerState state)
        {
            Vector2 direction = MoveKeysExtensions.ToDirection(moveKeys);
            float interval = ((eventModifiers & EventModifiers.Shift) > 0) ? fastMoveInterval : moveInterval;
            // The direction is normalized so diagonals move no faster than straight lines.
            // TimerState.deltaTime is in milliseconds, so a 16 ms tick moves 500 × 16 / 1000 = 8
            // pixels, or 16 pixels with Shift.
            var delta = direction.normalized * interval * state.deltaTime / 1000.0f;
            dropCallback?.Invoke(delta);
        }
    }
}
