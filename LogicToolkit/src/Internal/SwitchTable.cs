/*
 * Picks one value out of several by comparing an input field against a list of cases. GetValue
 * walks the cases in list order and returns the Then of the first case whose When equals the input
 * under T0's default equality comparer. If no case matches, it returns the default entry.
 */
using System;
using System.Collections.Generic;
using EncodedStrings;
using LogicToolkit;
using UnityEngine;

namespace Internal
{
    [System.Serializable]
    internal class SwitchTable<T0, T1, T2> : IValueSource<T2> where T1 : InputFieldBase<T0>, new() where T2 : new()
    {
        [SerializeField]
        private T1 _Value = new T1();
        internal static string InputFieldName() => nameof(_Value);
        [SerializeField][InlineField]
        private List<ValuePair<T1, T2>> _Cases = new List<ValuePair<T1, T2>>();
        [SerializeField]
        private T2 _Default = new T2();
        private static readonly System.Collections.Generic.EqualityComparer<T0> comparer = System.Collections.Generic.EqualityComparer<T0>.Default;

        internal static string ValueLabel()
        {
            return StringTable.GetString14();
        }

        internal static string CaseLabel()
        {
            return StringTable.GetString28();
        }

        internal static string DefaultLabel()
        {
            return StringTable.GetString29();
        }

        public T2 GetValue()
        {
            T0 v = _Value.Value;
            // With duplicate When values only the earlier case can be chosen. For example, input 2
            // with cases (1,A), (2,B), (2,C) yields B, and input 5 yields _Default.
            for (int i = 0; i < _Cases.Count; i++)
            {
                var c = _Cases[i];
                T0 w = c.When.Value;
                if (comparer.Equals(v, w))
                {
                    return c.Then;
                }
            }
            return _Default;
        }
    }
}
