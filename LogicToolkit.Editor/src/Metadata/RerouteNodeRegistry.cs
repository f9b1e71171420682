/*
 * At class load, maps each wire type to the concrete reroute node type that handles it. The static
 * constructor scans the editor type cache for non-abstract subclasses of RerouteNode<>, skips
 * those with nonzero NodeKind flags, and reads the allowed wire types from each one's closed
 * generic base. TryGetNode then answers lookups by wire type.
 */
using System;
using System.Collections.Generic;
using LogicToolkit;
using UnityEditor;

namespace Metadata
{
    internal class RerouteNodeRegistry
    {
        public readonly Type NodeType;
        public readonly Type RerouteBaseType;

        private static Dictionary<Type, RerouteNodeRegistry> registry;

        private RerouteNodeRegistry(Type nodeType, Type rerouteBaseType)
        {
            NodeType = nodeType;
            RerouteBaseType = rerouteBaseType;
        }

        static RerouteNodeRegistry()
        {
            registry = new Dictionary<Type, RerouteNodeRegistry>();
            foreach (var type in TypeCache.GetTypesDerivedFrom(typeof(RerouteNode<>)))
            {
                if (type.IsAbstract)
                {
                    continue;
                }

                var rerouteAttribute = Core.AttributeCache.GetAttribute<Internal.NodeKindAttribute>(type);
                // Types whose NodeKind attribute carries any nonzero flags are left out.
                if (rerouteAttribute != null && rerouteAttribute.Attributes != 0)
                {
                    continue;
                }

                var rerouteBaseType = TypeUtility.FindGenericType(type, typeof(RerouteNode<>), true);
                // Allowed wire types come from the closed RerouteNode<> base, not from the
                // concrete type; types without them register nothing.
                var wireTypes = Core.AttributeCache.GetAttribute<Internal.AllowedWireTypesAttribute>(rerouteBaseType)?.WireTypes;
                if (wireTypes == null)
                {
                    continue;
                }

                foreach (var wireType in wireTypes)
                {
                    // When two concrete types allow the same wire type, the one enumerated last
                    // wins.
                    registry[wireType] = new RerouteNodeRegistry(type, rerouteBaseType);
                }
            }
        }

        /// <summary>
        /// Returns false with node null when no reroute type was registered for wireType.
        /// </summary>
        public static bool TryGetNode(Type wireType, out RerouteNodeRegistry node)
        {
            return registry.TryGetValue(wireType, out node);
        }
    }
}
