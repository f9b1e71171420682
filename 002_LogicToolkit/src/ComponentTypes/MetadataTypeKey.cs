using System;

namespace ComponentTypes
{
    /// <summary>
    /// Looks up a type in an assembly's metadata by its name, its assembly name and its generic
    /// arguments; two keys are equal when all three strings are equal.
    /// </summary>
    internal readonly struct MetadataTypeKey : IEquatable<MetadataTypeKey>
    {
        public readonly string Name;
        public readonly string AssemblyName;
        public readonly string GenericTypes;

        public MetadataTypeKey(string name, string assemblyName, string genericTypes)
        {
            Name = name;
            AssemblyName = assemblyName;
            GenericTypes = genericTypes;
        }

        public bool Equals(MetadataTypeKey other)
        {
            return Name == other.Name && AssemblyName == other.AssemblyName && GenericTypes == other.GenericTypes;
        }

        public override bool Equals(object obj)
        {
            return obj is MetadataTypeKey other && Equals(other);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Name, AssemblyName, GenericTypes);
        }
    }
}
