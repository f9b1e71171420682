/*
 * Keeps a SerializedProperty and a UI element in step, as a manipulator that subclasses complete
 * by reading and writing the property's value. Values pass through UpdateValue in three ways.
 * SetValue writes to both the property and the element. A ChangeEvent from the element writes only
 * to the property. A refresh from the property updates only the element. Attaching to a panel
 * finds or creates a BindingContainer at the panel root and registers with it, and while attached
 * ApplyChanges re-reads the property. A callback passed to the constructor replaces element
 * syncing: the element is neither written nor listened to.
 */
using System;
using System.Collections.Generic;

using Controls;

using Localization;

using UnityEditor;

using UnityEngine.UIElements;

namespace Connectors
{
    internal abstract class SerializedPropertyBinder<T> : Manipulator, ISerializedObjectHost
    {
        #region Public fields

        public readonly SerializedProperty property;

        #endregion Public fields

        #region Private fields

        private readonly Action<T> m_OnValueChanged;
        /// <summary>
        /// True only when no callback was given; it gates every write into the target and the
        /// ChangeEvent subscription.
        /// </summary>
        private readonly bool m_SyncTarget;
        private T m_CurrentValue;
        private BindingContainer m_BindingContainer;

        /// <summary>
        /// Set while attached to a panel; ApplyChanges does nothing unless it is true.
        /// </summary>
        private bool m_RegisteredToUpdates = false;

        #endregion Private fields

        #region Public properties

        public SerializedObject TargetObject() => this.property.serializedObject;

        public T Value() => this.m_CurrentValue;

        public void SetValue(T value)
        {
            this.UpdateValue(value, true, true);
        }

        #endregion Public properties

        #region Public methods

        public SerializedPropertyBinder(SerializedProperty property) : this(property, (Action<T>)null)
        {
        }

        public SerializedPropertyBinder(SerializedProperty property, Action<T> onValueChanged)
        {
            this.property = property;
            this.m_OnValueChanged = onValueChanged;
            this.m_SyncTarget = onValueChanged == null;
        }

        private void UpdateValue(T newValue, bool applyToProperty, bool updateTarget)
        {
            // The equality check ends echo loops. Example: SetValue(5) stores 5, writes the
            // property and sets notify.value to 5. That raises a ChangeEvent carrying 5 back here,
            // and the call stops at this test.
            if (!EqualityComparer<T>.Default.Equals(this.m_CurrentValue, newValue))
            {
                this.m_CurrentValue = newValue;

                if (applyToProperty)
                {
                    this.ApplyValueToProperty();
                }

                if (this.m_SyncTarget && updateTarget && base.target is INotifyValueChanged<T> notify)
                {
                    notify.value = this.m_CurrentValue;
                }

                if (this.m_OnValueChanged != null)
                {
                    this.m_OnValueChanged?.Invoke(newValue);
                }
            }
        }

        /// <summary>
        /// Stores a value without writing the property, raising a ChangeEvent or invoking the
        /// callback, and unlike UpdateValue it skips the equality check.
        /// </summary>
        public void WriteValue(T newValue)
        {
            this.m_CurrentValue = newValue;
            if (this.m_SyncTarget && base.target is INotifyValueChanged<T> notify)
            {
                notify.SetValueWithoutNotify(newValue);
            }
        }

        public void Unbind()
        {
            // Setting target to null makes the Manipulator base run UnregisterCallbacksFromTarget
            // on the old element, which also leaves the BindingContainer.
            this.target = null;
        }

        #endregion Public methods

        #region Private/Protected methods

        protected abstract T ReadValue();
        protected abstract void WriteToProperty();

        protected override void RegisterCallbacksOnTarget()
        {
            this.target.RegisterCallback<AttachToPanelEvent>(this.OnAttachToPanel);
            this.target.RegisterCallback<DetachFromPanelEvent>(this.OnDetachFromPanel);

            if (this.m_SyncTarget && this.target is INotifyValueChanged<T>)
            {
                this.target.RegisterCallback<ChangeEvent<T>>(this.OnTargetValueChanged);
            }

            // An element already in a panel receives no AttachToPanelEvent, so the attach work
            // runs here directly.
            if (this.target.panel != null)
            {
                this.AttachToPanel(this.target.panel);
            }
        }

        private void OnTargetValueChanged(ChangeEvent<T> evt)
        {
            this.UpdateValue(evt.newValue, true, false);
        }

        protected override void UnregisterCallbacksFromTarget()
        {
            this.target.UnregisterCallback<AttachToPanelEvent>(this.OnAttachToPanel);
            this.target.UnregisterCallback<DetachFromPanelEvent>(this.OnDetachFromPanel);
            this.target.UnregisterCallback<ChangeEvent<T>>(this.OnTargetValueChanged);

            if (this.m_BindingContainer != null)
            {
                this.m_BindingContainer.UnregisterBinding(this);
                this.m_BindingContainer = null;
            }

            this.m_RegisteredToUpdates = false;
        }

        private void AttachToPanel(IPanel panel)
        {
            this.m_RegisteredToUpdates = true;

            // Leaving any previous container first keeps a re-attach from registering this binder
            // with two containers.
            if (this.m_BindingContainer != null)
            {
                this.m_BindingContainer.UnregisterBinding(this);
                this.m_BindingContainer = null;
            }

            VisualElement root = panel.visualTree;

            BindingContainer container = null;
            // Searches the root's direct children from the last one back, so the most recently
            // added container wins. Only if none is a direct child does Q search deeper, and only
            // if that also fails is a new container added.
            for (int index = root.hierarchy.childCount - 1; index >= 0; --index)
            {
                if (root.hierarchy.ElementAt(index) is BindingContainer existing)
                {
                    container = existing;
                    break;
                }
            }

            if (container == null)
            {
                container = root.Q<BindingContainer>();
            }
            if (container == null)
            {
                container = new BindingContainer();
                root.Add(container);
            }

            this.m_BindingContainer = container;
            m_BindingContainer.RegisterBinding(this);

            // Pulls the property's current value into the element right after attaching.
            this.NotifyValueChanged();
        }

        private void OnAttachToPanel(AttachToPanelEvent evt)
        {
            if (this.target != null)
            {
                this.AttachToPanel(evt.destinationPanel);
            }
        }

        private void OnDetachFromPanel(DetachFromPanelEvent evt)
        {
            // The flag is cleared even when target is null, so ApplyChanges stops either way.
            this.m_RegisteredToUpdates = false;

            if (this.target != null)
            {
                if (this.m_BindingContainer != null)
                {
                    this.m_BindingContainer.UnregisterBinding(this);
                    this.m_BindingContainer = null;
                }
            }
        }

        void ISerializedObjectHost.ApplyChanges()
        {
            if (this.m_RegisteredToUpdates)
            {
                try
                {
                    // An ObjectDisposedException raised here is swallowed only when its message
                    // ends with the table string; any other exception propagates.
                    if (SerializedProperty.EqualContents(this.property, this.property))
                    { // force check for update...
                        this.NotifyValueChanged();
                    }
                }
                catch (ObjectDisposedException exception)
                {
                    if (!exception.Message.EndsWith(StringTable.GetString631(), StringComparison.Ordinal))
                        throw;
                }
            }
        }

        /// <summary>
        /// Refreshes from the property: ReadValue supplies the value, and applyToProperty is false
        /// so the value is not written straight back.
        /// </summary>
        private void NotifyValueChanged()
        {
            T currentValue = this.ReadValue();
            this.UpdateValue(currentValue, false, true);
        }

        private void ApplyValueToProperty()
        {
            // WriteToProperty must run first so that ApplyModifiedProperties has the new value to
            // commit.
            this.WriteToProperty();
            this.property.serializedObject.ApplyModifiedProperties();
        }

        #endregion Private/Protected methods
    }
}
