/*
 * Base for named, identified arguments whose value type each subclass supplies.
 */
using System;
using UnityEngine;
using LogicToolkit;

namespace Internal
{
    [Serializable]
    internal abstract class ArgumentBase : IIdentifiable<UniqueId>
    {
        /// <summary>
        /// The initializer runs on construction, so each new argument gets a fresh id;
        /// deserialization then replaces it with the stored value.
        /// </summary>
        [SerializeField] private UniqueId _Id = UniqueId.NewId();
        [SerializeField] private string _Name = EncodedStrings.StringTable.GetString24();

        internal static string IdLabel => EncodedStrings.StringTable.GetString6();
        internal static string NameLabel => EncodedStrings.StringTable.GetString7();

        public abstract Type ValueType { get; }
        public UniqueId Id => _Id;
        public string Name => _Name;
    }
}
