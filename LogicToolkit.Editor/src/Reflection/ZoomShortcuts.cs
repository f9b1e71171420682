/*
 * Shortcut context that maps Action with right bracket to zoom in and Action with left bracket to
 * zoom out. The static handlers cast args.context back to ZoomShortcuts and call the given
 * callback with a signed step of +0.1 or -0.1, not an absolute zoom.
 */
using System;
using Controls;
using UnityEditor.ShortcutManagement;
using UnityEngine;

namespace Reflection
{
    class ZoomShortcuts : ShortcutContextManipulator
    {
        private Action<float> zoomCallback;

        private readonly float zoomStep = 0.1f;

        public ZoomShortcuts(Action<float> aZoomCallback)
        {
            zoomCallback = aZoomCallback;
        }

        [Shortcut("Logic Toolkit/Zoom In", typeof(ZoomShortcuts), KeyCode.RightBracket, ShortcutModifiers.Action)]
        private static void OnZoomIn(ShortcutArguments args)
        {
            ZoomShortcuts shortcuts = args.context as ZoomShortcuts;
            shortcuts.ZoomIn();
        }

        [Shortcut("Logic Toolkit/Zoom Out", typeof(ZoomShortcuts), KeyCode.LeftBracket, ShortcutModifiers.Action)]
        private static void OnZoomOut(ShortcutArguments args)
        {
            ZoomShortcuts shortcuts = args.context as ZoomShortcuts;
            shortcuts.ZoomOut();
        }

        private void ZoomIn()
        {
            // A null callback makes the shortcut do nothing.
            zoomCallback?.Invoke(1f * zoomStep);
        }

        private void ZoomOut()
        {
            zoomCallback?.Invoke(-1f * zoomStep);
        }
    }
}
