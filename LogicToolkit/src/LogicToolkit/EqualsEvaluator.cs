/*
 * Compares the current values of two input fields of type T with the default equality comparer for
 * T.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LogicToolkit
{
    [Serializable]
    public class EqualsEvaluator<T, TInputField> : IEvaluator where TInputField : InputFieldBase<T>, new()
    {
        /// <summary>
        /// One comparer per closed generic type; it uses IEquatable&lt;T&gt; when T implements it
        /// and Equals otherwise, and two nulls compare equal.
        /// </summary>
        private static EqualityComparer<T> _Comparer = EqualityComparer<T>.Default;

        [SerializeField] private TInputField _Value1 = new TInputField();
        [SerializeField] private TInputField _Value2 = new TInputField();

        internal static string Value1Label => EncodedStrings.StringTable.GetString81();
        internal static string Value2Label => EncodedStrings.StringTable.GetString82();

        public bool Evaluate()
        {
            // Both values are read on each call, so the result reflects the fields' present
            // values.
            T value1 = _Value1.Value;
            T value2 = _Value2.Value;
            return _Comparer.Equals(value1, value2);
        }
    }
}
