/*
 * Serializable base that gives subclasses a stored UniqueId; nothing in the class assigns it, so
 * the value comes from serialized data.
 */
using LogicToolkit;
using UnityEngine;

namespace Internal
{
    internal abstract class IdentityHolder : IIdentifiable<UniqueId>
    {
        /// <summary>
        /// Field name used to look up the serialized id property.
        /// </summary>
        internal const string IdFieldName = nameof(_Id);

        [SerializeField] private UniqueId _Id;

        public UniqueId Id => _Id;
    }
}
