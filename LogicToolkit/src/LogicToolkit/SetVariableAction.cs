/*
 * An action that writes its input field into the referenced variable.
 */
using System;
using System.ComponentModel;
using EncodedStrings;
using UnityEngine;

namespace LogicToolkit
{
    [Serializable]
    [DisplayName("Set Variable")]
    internal class SetVariableAction : ActionComponent
    {
        [SerializeField]
        private VariableReference _VariableReference = new();

        [SerializeReference]
        private InputFieldBase _Input;

        internal static string DataPropertyName() => nameof(_Input);

        internal static string GetVariablePropertyName() => nameof(_VariableReference);

        internal static string CategoryName => StringTable.GetString97();

        internal static string SetterTitle => StringTable.GetString99();

        protected override void OnAction()
        {
            var v = _VariableReference.Variable;
            // An unresolved reference makes the action do nothing. Otherwise the input field
            // object is passed to the variable's SetValue as it is.
            if (v != null)
                v.SetValue(_Input);
        }
    }
}
