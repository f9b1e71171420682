// Stand-in for Unity (the stand-in's own machinery, no Unity counterpart): Object.Instantiate. The copy is made through the serializer: each
// object's data is written and read back into a new object of the same type, with references to the
// copied objects (the original, its GameObject's components and children) pointing at the copies.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace UnityEngine.StandIn
{
    internal static class ObjectCloner
    {
        /// <summary>Writes references by instance id and reads them back, remapped to the copies.</summary>
        private sealed class RemappingReferences : Serializer.IObjectReferences
        {
            public readonly Dictionary<Object, Object> map = new(ReferenceEqualityComparer.Instance);

            public JsonNode Write(Object target) => Serializer.InstanceIdReferences.Instance.Write(target);

            public Object Read(JsonNode node, Type expectedType)
            {
                var original = Serializer.InstanceIdReferences.Instance.Read(node, typeof(Object));
                if (original == null) return null;
                var result = map.TryGetValue(original, out var copy) ? copy : original;
                return expectedType.IsInstanceOfType(result) ? result : null;
            }
        }

        public static Object Clone(Object original)
        {
            switch (original)
            {
                case GameObject gameObject:
                    return CloneGameObject(gameObject);
                case Component component:
                {
                    var references = CloneHierarchy(component.gameObject);
                    return references.map[component];
                }
                default:
                    return CloneObject(original);
            }
        }

        private static Object CloneObject(Object original)
        {
            var type = original.GetType();
            var copy = original is ScriptableObject
                ? ScriptableObject.CreateInstanceWithoutMessages(type)
                : (Object)Activator.CreateInstance(type, true);
            var references = new RemappingReferences();
            references.map[original] = copy;

            var data = Serializer.Write(original, references);
            Serializer.Read(data, copy, references);
            copy.name = original.name + "(Clone)";
            if (copy is ScriptableObject scriptableObject) scriptableObject.AwakeAndEnable();
            return copy;
        }

        private static GameObject CloneGameObject(GameObject original)
        {
            var references = CloneHierarchy(original);
            return (GameObject)references.map[original];
        }

        /// <summary>Copies the GameObject with its children, then activates the copy (Awake, OnEnable).</summary>
        private static RemappingReferences CloneHierarchy(GameObject original)
        {
            var references = new RemappingReferences();
            var pairs = new List<(Component original, Component copy)>();
            var activeStates = new List<(GameObject copy, bool active)>();
            var root = CreateCopies(original, null, references, pairs, activeStates);

            foreach (var (source, copy) in pairs)
            {
                var data = Serializer.Write(source, references);
                Serializer.Read(data, copy, references);
                if (source is Behaviour behaviour) ((Behaviour)copy).m_Enabled = behaviour.m_Enabled;
            }

            root.name = original.name + "(Clone)";
            foreach (var (copy, active) in activeStates)
            {
                if (!ReferenceEquals(copy, root)) copy.SetActiveWithoutMessages(active);
            }
            // A prefab's template stays inactive; its copy gets the active state the prefab was saved with.
            root.SetActive(AssetFiles.GetPrefabActive(original) ?? original.activeSelf);
            return references;
        }

        private static GameObject CreateCopies(GameObject original, Transform parent, RemappingReferences references,
            List<(Component, Component)> pairs, List<(GameObject, bool)> activeStates)
        {
            var copy = new GameObject(original.name, false) { hideFlags = original.hideFlags };
            references.map[original] = copy;
            references.map[original.transform] = copy.transform;
            activeStates.Add((copy, original.activeSelf));
            if ((object)parent != null) copy.transform.SetParent(parent);

            foreach (var component in original.m_Components)
            {
                if (component is Transform || component.m_Destroyed) continue;
                var componentCopy = copy.AddComponentWithoutMessages(component.GetType());
                if ((object)componentCopy == null) continue;
                references.map[component] = componentCopy;
                pairs.Add((component, componentCopy));
            }

            foreach (Transform child in original.transform)
            {
                CreateCopies(child.gameObject, copy.transform, references, pairs, activeStates);
            }
            return copy;
        }
    }
}
