/*
 * Serializable function signature made of a name, a UniqueId and a list of ParameterType entries
 * keyed by UniqueId, with a StringTable key accessor for each serialized field;
 * FunctionDefinitionMap holds these definitions keyed by their Id.
 */
using System;
using System.Collections.Generic;
using Core;
using EncodedStrings;
using LogicToolkit;
using UnityEngine;

namespace Internal
{
    [Serializable]
    [IgnoreGenerator]
    internal class FunctionDefinition : IIdentifiable<UniqueId>
    {
        [SerializeField]
        private string _Name;
        /// <summary>
        /// Each new instance gets a fresh id; Unity deserialization then overwrites it with the
        /// saved one.
        /// </summary>
        [SerializeField]
        private UniqueId _Id = UniqueId.NewId();
        [SerializeField]
        private IdentifiedList<UniqueId, ParameterType> _Parameters = new IdentifiedList<UniqueId, ParameterType>();

        internal static string GetIdKey() => StringTable.GetString6();
        internal static string GetNameKey() => StringTable.GetString7();
        internal static string GetParametersKey() => StringTable.GetString13();

        public UniqueId Id => _Id;

        public string GetName() => _Name;

        internal IReadOnlyCollection<ParameterType> GetParameters() => _Parameters;
    }

    [Serializable]
    internal class FunctionDefinitionMap : IdentifiedList<UniqueId, FunctionDefinition>
    {
    }
}
