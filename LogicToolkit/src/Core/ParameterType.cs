/*
 * Serializable argument whose value type is read from a stored SerializableType, with a static
 * accessor for its StringTable key.
 */
using System;
using EncodedStrings;
using Internal;
using LogicToolkit;
using UnityEngine;

namespace Core
{
    [Serializable]
    internal class ParameterType : ArgumentBase
    {
        [SerializeField]
        private SerializableType _Type = default;

        internal static string GetTypeKey() => StringTable.GetString79();

        public override Type ValueType => _Type.Type;
    }
}
