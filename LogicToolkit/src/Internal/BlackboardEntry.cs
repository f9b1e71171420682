/*
 * Serializable blackboard slot that pairs a name with a managed Variable reference and a
 * runtime-only link to the Blackboard that owns it.
 */
using System;
using Core;
using EncodedStrings;
using LogicToolkit;
using UnityEngine;

namespace Internal
{
    [Serializable]
    [IgnoreGenerator]
    internal class BlackboardEntry : ManagedReference<Variable>
    {
        [SerializeField]
        private string _Name;

        /// <summary>
        /// NonSerialized, so it is empty after loading until SetBlackboard is called.
        /// </summary>
        [NonSerialized]
        private Blackboard blackboard;

        internal static string GetNameFieldName() => StringTable.GetString7();

        public string GetName()
        {
            return _Name;
        }

        public void SetName(string name)
        {
            _Name = name;
        }

        public Blackboard GetBlackboard() => blackboard;

        internal void SetBlackboard(Blackboard value)
        {
            blackboard = value;
        }

        /// <summary>
        /// After the base restores the managed reference, this points the variable's entry back at
        /// this slot; it is skipped when no variable is held.
        /// </summary>
        protected override void OnAfterDeserialize()
        {
            base.OnAfterDeserialize();
            if (GetManagedReference() != null)
            {
                GetManagedReference().entry = this;
            }
        }
    }
}
