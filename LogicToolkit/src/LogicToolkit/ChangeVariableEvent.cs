/*
 * Writes the referenced variable to the output port and then fires the event, each time that
 * variable's value changes.
 */
using System;
using UnityEngine;

namespace LogicToolkit
{
    [Serializable]
    internal class ChangeVariableEvent : EventComponent
    {
        internal const string VariableReferenceFieldName = nameof(_VariableReference);
        internal const string OutputFieldName = nameof(_Output);

        [SerializeField]
        private VariableReference _VariableReference = new();

        [SerializeReference]
        private IOutputDataPort _Output;


        [NonSerialized]
        private IVariable previousVariable = null;

        /// <summary>
        /// The reference is read again on each activation, and any earlier handler is removed
        /// first, so activating twice does not stack handlers.
        /// </summary>
        protected override void OnActivated()
        {
            var newPreVariable = _VariableReference.Variable;

            if (previousVariable != null)
            {
                previousVariable.ValueChanged -= OnValueChanged;
                previousVariable = null;
            }

            previousVariable = newPreVariable;


            if (previousVariable != null)
                previousVariable.ValueChanged += OnValueChanged;
        }

        /// <summary>
        /// The output is written before OnEvent, so the port already holds the new value when the
        /// event runs.
        /// </summary>
        void OnValueChanged()
        {
            _Output.SetValue(previousVariable);
            OnEvent();
        }

        /// <summary>
        /// Unsubscribing here means a deactivated event no longer reacts to variable changes.
        /// </summary>
        protected override void OnDeactivated()
        {
            if (previousVariable != null)
            {
                previousVariable.ValueChanged -= OnValueChanged;
                previousVariable = null;
            }
        }
    }
}
