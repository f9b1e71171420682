/*
 * Shares one hidden tracker element per SerializedObject, and one per serialized property, among
 * many listeners. On the first registration the container creates the tracker as a hidden child
 * and adds the listener to its set. It removes the tracker once the last listener unregisters.
 * Trackers use Unity's TrackSerializedObjectValue or TrackPropertyValue to receive change events
 * and call ApplyChanges or InvokeCallback on each listener. Managed-reference properties are also
 * polled on every editor update while their tracker is on a panel, and the referenced object is
 * compared by identity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Localization;
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine.UIElements;

namespace Controls
{
    internal class BindingContainer : VisualElement
    {
        /// <summary>
        /// One tracker for each SerializedObject that a host's TargetObject returns.
        /// </summary>
        private Dictionary<SerializedObject, SerializedObjectBinding> m_ObjectBindings =
            new Dictionary<SerializedObject, SerializedObjectBinding>();

        /// <summary>
        /// Keyed by the target's instance ID plus the property path. Separate SerializedProperty
        /// objects for the same field therefore share one tracker.
        /// </summary>
        private Dictionary<SerializedPropertyKey, SerializedPropertyBinding> m_PropertyBindings =
            new Dictionary<SerializedPropertyKey, SerializedPropertyBinding>();

        public BindingContainer()
        {
            // The container only holds trackers and takes no layout space.
            style.display = DisplayStyle.None;
        }

        public void RegisterBinding(ISerializedObjectHost host)
        {
            SerializedObject serializedObject = host.TargetObject();
            // The first host for an object creates the tracker and adds it as a child; later hosts
            // only join its set. Registering the same host twice has no extra effect, and a single
            // unregister then removes it.
            if (!m_ObjectBindings.TryGetValue(serializedObject, out SerializedObjectBinding binding))
            {
                binding = new SerializedObjectBinding(serializedObject);
                Add(binding);
                m_ObjectBindings.Add(serializedObject, binding);
            }

            binding.Bindings.Add(host);
        }

        public void UnregisterBinding(ISerializedObjectHost host)
        {
            SerializedObject serializedObject = host.TargetObject();
            // Unregistering a host that was never registered, or whose object has no tracker, does
            // nothing.
            if (m_ObjectBindings.TryGetValue(serializedObject, out SerializedObjectBinding binding))
            {
                binding.Bindings.Remove(host);
                // Dropping the last host takes the tracker out of both the hierarchy and the map,
                // so the next registration builds a fresh one.
                if (binding.Bindings.Count == 0)
                {
                    binding.RemoveFromHierarchy();
                    m_ObjectBindings.Remove(serializedObject);
                }
            }
        }

        public void RegisterPropertyBinding(PanelAttachManipulator manipulator)
        {
            // The manipulator's bindingHelper serves as the key. The first manipulator's
            // GetProperty() supplies the property that all later manipulators with an equal key
            // share.
            SerializedPropertyKey key = manipulator.bindingHelper;
            if (!m_PropertyBindings.TryGetValue(key, out SerializedPropertyBinding binding))
            {
                binding = new SerializedPropertyBinding(manipulator.GetProperty());
                Add(binding);
                m_PropertyBindings.Add(key, binding);
            }

            binding.PropertyBindings.Add(manipulator);
        }

        public void UnregisterPropertyBinding(PanelAttachManipulator manipulator)
        {
            SerializedPropertyKey key = manipulator.bindingHelper;
            if (m_PropertyBindings.TryGetValue(key, out SerializedPropertyBinding binding))
            {
                binding.PropertyBindings.Remove(manipulator);
                if (binding.PropertyBindings.Count == 0)
                {
                    binding.RemoveFromHierarchy();
                    m_PropertyBindings.Remove(key);
                }
            }
        }

        private class SerializedObjectBinding : VisualElement
        {
            private readonly SerializedObject m_SerializedObject;
            public readonly HashSet<ISerializedObjectHost> Bindings = new HashSet<ISerializedObjectHost>();

            public SerializedObjectBinding(SerializedObject serializedObject)
            {
                m_SerializedObject = serializedObject;
                style.display = DisplayStyle.None;
                // With a null callback, the change is delivered to this element as a
                // SerializedObjectChangeEvent, which the next line handles.
                this.TrackSerializedObjectValue(serializedObject, null);
                RegisterCallback<SerializedObjectChangeEvent>(OnSerializedObjectChanged);
            }

            private void OnSerializedObjectChanged(SerializedObjectChangeEvent evt)
            {
                // Iterates a snapshot so that a host which registers or unregisters during
                // ApplyChanges does not modify the set being enumerated, which would throw.
                foreach (ISerializedObjectHost host in Bindings.ToArray())
                {
                    host.ApplyChanges();
                }
            }
        }

        private class SerializedPropertyBinding : VisualElement
        {
            private readonly SerializedProperty m_Property;
            private bool m_IsAttached;
            private bool m_IsManagedReference;
            private object m_LastManagedValue;

            public SerializedPropertyBinding(SerializedProperty property)
            {
                PropertyBindings = new HashSet<PanelAttachManipulator>();
                m_Property = property;
                m_IsAttached = false;
                // Decided once, from the property type at construction; only managed references
                // are polled.
                m_IsManagedReference = m_Property.propertyType == SerializedPropertyType.ManagedReference;
                style.display = DisplayStyle.None;
                this.TrackPropertyValue(property, null);
                RegisterCallback<SerializedPropertyChangeEvent>(OnPropertyChanged);
                RegisterCallback<AttachToPanelEvent>(OnAttachedToPanel);
                RegisterCallback<DetachFromPanelEvent>(OnDetachedFromPanel);
            }

            public readonly HashSet<PanelAttachManipulator> PropertyBindings;

            /// <summary>
            /// Captures the current reference as the baseline, so that attaching alone fires no
            /// notification, then hooks the editor update loop.
            /// </summary>
            private void OnAttachedToPanel(AttachToPanelEvent evt)
            {
                m_IsAttached = true;
                if (m_IsManagedReference)
                {
                    m_LastManagedValue = m_Property.managedReferenceValue;
                    EditorApplication.update += PollManagedReference;
                }
            }

            private void PollManagedReference()
            {
                // Returns early once detached.
                if (!m_IsAttached)
                {
                    return;
                }

                if (m_IsManagedReference)
                {
                    object value = m_Property.managedReferenceValue;
                    // This compares references. Assigning a different object fires NotifyBindings,
                    // but edits to fields inside the same object do not.
                    if (value != m_LastManagedValue)
                    {
                        m_LastManagedValue = m_Property.managedReferenceValue;
                        NotifyBindings();
                    }
                }
            }

            private void NotifyBindings()
            {
                // Snapshot for the same reason as in OnSerializedObjectChanged: a callback that
                // unregisters would otherwise modify the set during enumeration.
                foreach (PanelAttachManipulator manipulator in PropertyBindings.ToArray())
                {
                    manipulator.InvokeCallback();
                }
            }

            /// <summary>
            /// Unhooks polling while detached. A later attach hooks it again with a new baseline.
            /// </summary>
            private void OnDetachedFromPanel(DetachFromPanelEvent evt)
            {
                if (m_IsManagedReference)
                {
                    EditorApplication.update -= PollManagedReference;
                }

                m_IsAttached = false;
            }

            private void OnPropertyChanged(SerializedPropertyChangeEvent evt)
            {
                try
                {
                    // Only events aimed at this tracker and describing its own property get
                    // through.
                    if (evt.target == this && SerializedProperty.EqualContents(evt.changedProperty, m_Property))
                    {
                        if (m_Property.propertyType == SerializedPropertyType.ManagedReference)
                        {
                            // Refreshing the baseline keeps the next poll from reporting this same
                            // change a second time.
                            m_LastManagedValue = m_Property.managedReferenceValue;
                        }

                        NotifyBindings();
                    }
                }
                catch (NullReferenceException ex)
                {
                    // Swallows only a NullReferenceException whose message equals one string-table
                    // text. Any other exception is rethrown.
                    if (ex.Message != StringTable.GetString634())
                    {
                        throw;
                    }
                }
                catch (ObjectDisposedException ex)
                {
                    // Likewise swallows an ObjectDisposedException only when its message ends with
                    // another string-table text, using an ordinal comparison.
                    if (!ex.Message.EndsWith(StringTable.GetString631(), StringComparison.Ordinal))
                    {
                        throw;
                    }
                }
            }
        }
    }
}
