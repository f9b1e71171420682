/*
 * Forwards editor play mode state changes to a callback, but only while the manipulated element is
 * attached to a panel. The subscription to EditorApplication.playModeStateChanged is added on
 * AttachToPanel and removed on DetachFromPanel, and m_IsTargetSetup gates the callback in between.
 * Adding the manipulator to an element that is already on a panel does not subscribe until that
 * element is next attached.
 */
using System;
using UnityEditor;
using UnityEditor.IMGUI.Controls;
using UnityEngine;
using UnityEngine.UIElements;

namespace Controls
{
    internal class PlayModeListener : Manipulator
    {
        private readonly Action<PlayModeStateChange> m_PlayModeStateChanged;
        /// <summary>
        /// True only between an attach and the following detach of the target.
        /// </summary>
        private bool m_IsTargetSetup = false;

        public PlayModeListener(Action<PlayModeStateChange> onPlayModeStateChanged)
        {
            m_PlayModeStateChanged = onPlayModeStateChanged;
        }

        protected override void RegisterCallbacksOnTarget()
        {
            target.RegisterCallback<AttachToPanelEvent>(OnAttachToPanel);
            target.RegisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
        }

        protected override void UnregisterCallbacksFromTarget()
        {
            target.UnregisterCallback<AttachToPanelEvent>(OnAttachToPanel);
            target.UnregisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
        }

        void OnAttachToPanel(AttachToPanelEvent evt)
        {
            m_IsTargetSetup = true;
            EditorApplication.playModeStateChanged += OnPlayModeStateChanged;
        }

        void OnDetachFromPanel(DetachFromPanelEvent evt)
        {
            m_IsTargetSetup = false;
            EditorApplication.playModeStateChanged -= OnPlayModeStateChanged;
        }

        void OnPlayModeStateChanged(PlayModeStateChange state)
        {
            if (m_IsTargetSetup)
            {
                // They should have unregistered... but doing a double check here
                // else don't call their action.
                m_PlayModeStateChanged?.Invoke(state);
            }
        }
    }
}
