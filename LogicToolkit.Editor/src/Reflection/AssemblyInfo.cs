using System;
using System.Collections.Generic;
using System.Diagnostics;
using Localization;
using LogicToolkit.Editors;
using Metadata;

namespace Reflection
{
    /// <summary>
    /// Serializable record of one assembly and its types, used to look types up again by full name.
    /// </summary>
    [Serializable]
    class AssemblyInfo : MetadataHolder
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        string name;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        string fullName;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        string location;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        AssemblySources sources;

        /// <summary>
        /// SerializeReference keeps type records as shared references rather than copies.
        /// </summary>
        [UnityEngine.SerializeReference]
        internal ReflectedType[] _Types;

        [UnityEngine.SerializeReference]
        internal ReflectedType[] _ExportedTypes;

        /// <summary>
        /// Types of this assembly that carry MovedFromAttribute, keyed by their old identity.
        /// </summary>
        internal SerializableLookup<Core.TypeIdentity, ReflectedType> movedFromTypes;

        public string GetName() => name;

        void SetName(string value) => name = value;

        public string GetFullName() => fullName;

        void SetFullName(string value) => fullName = value;

        public string GetLocation() => location;

        void SetLocation(string value) => location = value;

        public AssemblySources GetSources() => sources;

        void SetSources(AssemblySources value) => sources = value;

        public IReadOnlyList<ReflectedType> GetTypes() => _Types;
        public IReadOnlyList<ReflectedType> GetExportedTypes() => _ExportedTypes;

        internal AssemblyInfo(string name, string fullName, string location, AssemblySources sources)
        {
            SetName(name);
            SetFullName(fullName);
            SetLocation(location);
            SetSources(sources);
        }

        /// <summary>
        /// Walks down nested records when the name starts with a parent's full name plus the
        /// separator; once the prefix matches, the search commits to that parent and does not try
        /// later siblings.
        /// </summary>
        static ReflectedType FindType(string name, IReadOnlyList<ReflectedType> types)
        {
            for (var i = 0; i < types.Count; i++)
            {
                var type = types[i];
                if (type.FullName() == name)
                    return type;

                if (name.StartsWith(type.FullName() + StringTable.GetString622(), StringComparison.Ordinal))
                {
                    var nestedTypes = type.NestedTypes();
                    if (nestedTypes != null)
                        return FindType(name, nestedTypes);

                    return null;
                }
            }

            return null;
        }

        /// <summary>
        /// Declared types are searched before exported types; null when neither list holds the
        /// name.
        /// </summary>
        public ReflectedType FindType(string typeName)
        {
            ReflectedType result = FindType(typeName, _Types);
            if (result != null)
                return result;

            result = FindType(typeName, _ExportedTypes);
            if (result != null)
                return result;

            return null;
        }
    }
}
