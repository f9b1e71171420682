/*
 * Ties a SerializedProperty to a visual element's panel life cycle. While the target is attached,
 * the manipulator is registered with a BindingContainer that is found in, or added to, the root of
 * the panel's visual tree. It is unregistered on detach or removal. The attach state makes the
 * stored callback fire with the property only when the element attaches again after a detach,
 * never on the first attach. A small extension also fades an element's opacity.
 */
using System;
using UnityEditor;
using UnityEngine.UIElements;
using UnityEngine.UIElements.Experimental;

namespace Controls
{
    internal class PanelAttachManipulator : Manipulator
    {
        private readonly SerializedProperty _property;
        private readonly Action<SerializedProperty> _changeValueCallback;
        internal readonly SerializedPropertyKey bindingHelper;
        /// <summary>
        /// Container this manipulator is currently registered with; it is null whenever the
        /// manipulator is not registered, so every unregister path checks it first.
        /// </summary>
        private BindingContainer _container;

        public SerializedProperty GetProperty() => _property;

        /// <summary>
        /// Initial until the first attach; it is set to Detached on detach so the next attach is
        /// known to be a reattach.
        /// </summary>
        private AttachState _state = AttachState.Initial;

        public PanelAttachManipulator(SerializedProperty p, Action<SerializedProperty> callback)
        {
            _property = p;
            _changeValueCallback = callback;
            bindingHelper = new SerializedPropertyKey(p);
        }

        internal void InvokeCallback()
        {
            _changeValueCallback?.Invoke(_property);
        }

        protected override void RegisterCallbacksOnTarget()
        {
            target.RegisterCallback<AttachToPanelEvent>(OnTargetAttach);
            target.RegisterCallback<DetachFromPanelEvent>(OnTargetDetach);

            // An element that is already in a panel gets no AttachToPanelEvent, so attachment is
            // run at once.
            if (target.panel != null)
                OnTargetAttach(target.panel);
        }

        protected override void UnregisterCallbacksFromTarget()
        {
            target.UnregisterCallback<AttachToPanelEvent>(OnTargetAttach);
            target.UnregisterCallback<DetachFromPanelEvent>(OnTargetDetach);

            if (_container != null)
            {
                _container.UnregisterPropertyBinding(this);
                _container = null;
            }

            // Reset so that a later registration treats its first attach as initial and does not
            // invoke the callback.
            _state = AttachState.Initial;
        }

        private void OnTargetAttach(IPanel panel)
        {
            // Drops any earlier registration so the manipulator sits in at most one container,
            // even when attach runs twice without a detach in between.
            if (_container != null)
            {
                _container.UnregisterPropertyBinding(this);
                _container = null;
            }

            var parent = panel.visualTree;

            // Prefer the last container among the root's children, then any container in the tree.
            BindingContainer container = null;
            for (int i = parent.hierarchy.childCount - 1; i >= 0; i--)
            {
                if (parent.hierarchy[i] is BindingContainer existing)
                {
                    container = existing;
                    break;
                }
            }

            if (container == null)
                container = parent.Q<BindingContainer>();

            // No container exists anywhere in the tree, so one is created and appended to the
            // root, where later manipulators on this panel find it among the root's children.
            if (container == null)
            {
                container = new BindingContainer();
                parent.Add(container);
            }

            _container = container;
            _container.RegisterPropertyBinding(this);

            // The Attached state has no case, so a repeated attach re-registers without invoking
            // the callback.
            switch (_state)
            {
                case AttachState.Initial:
                    _state = AttachState.Attached;
                    break;
                case AttachState.Detached:
                    _state = AttachState.Attached;
                    InvokeCallback();
                    break;
            }
        }

        private void OnTargetAttach(AttachToPanelEvent evt)
        {
            if (target != null)
                OnTargetAttach(evt.destinationPanel);
        }

        private void OnTargetDetach(DetachFromPanelEvent evt)
        {
            if (target != null)
            {
                if (_container != null)
                {
                    _container.UnregisterPropertyBinding(this);
                    _container = null;
                }

                _state = AttachState.Detached;
            }
        }

        public void ClearTarget()
        {
            // Goes through the Manipulator target setter, which runs UnregisterCallbacksFromTarget
            // for the current target.
            target = null;
        }

        private enum AttachState
        {
            Initial,
            Attached,
            Detached,
        }
    }

    internal static class TransitionAnimationExtensions
    {
        /// <summary>
        /// Animates from the element's current resolved opacity to the given value over durationMs
        /// milliseconds, writing each step to the inline style.
        /// </summary>
        public static ValueAnimation<float> FadeOpacity(this ITransitionAnimations animations, float to, int durationMs)
        {
            return animations.Start(e => e.resolvedStyle.opacity, to, durationMs, (e, opacity) => e.style.opacity = opacity);
        }
    }
}
