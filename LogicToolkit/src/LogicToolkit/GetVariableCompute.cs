/*
 * An action that copies the referenced variable to its output port and keeps a subscription to
 * that variable, so that changes mark the owning compute node dirty.
 */
using System;
using System.ComponentModel;
using EncodedStrings;
using UnityEngine;

namespace LogicToolkit
{
    [Serializable]
    [DisplayName("Get Variable")]
    internal class GetVariableCompute : ActionComponent
    {
        [SerializeField]
        private VariableReference _VariableReference = new();

        [SerializeReference]
        private IOutputDataPort _Output;

        internal static string DataPortPropertyName() => nameof(_Output);

        internal static string GetVariablePropertyName() => nameof(_VariableReference);

        internal static string Category => StringTable.GetString97();

        internal static string Title => StringTable.GetString98();

        /// <summary>
        /// Dirtying the node makes the next read of its output recompute, which runs OnAction
        /// again.
        /// </summary>
        private void OnPreviousValueChanged()
        {
            if (Node is ComputeNodeBase node)
                node.MarkDirty();
        }

        private IVariable previousVariable;

        protected override void OnAction()
        {
            var currentVariable = _VariableReference.Variable;

            // An unresolved reference leaves the output's previous value in place.
            if (currentVariable != null)
                _Output.SetValue(currentVariable);

            // The subscription changes only when the reference resolves to a different variable.
            // The old handler is removed first, and a null variable ends the subscription.
            if (previousVariable != currentVariable)
            {
                if (previousVariable != null)
                {
                    previousVariable.ValueChanged -= OnPreviousValueChanged;
                    previousVariable = null;
                }

                previousVariable = currentVariable;

                if (previousVariable != null)
                    previousVariable.ValueChanged += OnPreviousValueChanged;
            }
        }
    }
}
