// Stand-in for Unity's UnityEngine.GameObject: keeps its components, its active state and its scene;
// AddComponent runs Awake and OnEnable, SetActive runs OnEnable/OnDisable of its behaviours.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new();
        private bool m_Active = true;
        private readonly Transform m_Transform;
        internal Scene m_Scene;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, Type.EmptyTypes)
        {
        }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            m_Scene = SceneManager.GetActiveScene();
            m_Transform = new Transform();
            AttachComponent(m_Transform);
            m_Transform.m_Awoken = true;
            if (components == null) return;
            foreach (var type in components) AddComponent(type);
        }

        /// <summary>A GameObject for a copy: starts inactive, so that no message runs before its data is in.</summary>
        internal GameObject(string name, bool active) : this(name)
        {
            m_Active = active;
        }

        /// <summary>Sets the active flag without messages (for a copy being built while its root is inactive).</summary>
        internal void SetActiveWithoutMessages(bool value) => m_Active = value;

        public Transform transform => m_Transform;

        public GameObject gameObject => this;

        public Scene scene => m_Scene;

        public bool activeSelf => m_Active;

        public bool activeInHierarchy
        {
            get
            {
                if (!m_Active || m_Destroyed) return false;
                var parent = m_Transform.parent;
                return (object)parent == null || parent.gameObject.activeInHierarchy;
            }
        }

        /// <summary>Activating runs Awake (first time) and OnEnable; deactivating runs OnDisable, in this object and its children.</summary>
        public void SetActive(bool value)
        {
            if (m_Active == value) return;
            bool wasActive = activeInHierarchy;
            m_Active = value;
            bool isActive = activeInHierarchy;
            if (wasActive != isActive) OnActiveInHierarchyChanged(isActive);
        }

        internal void OnActiveInHierarchyChanged(bool active)
        {
            foreach (var component in m_Components.ToArray())
            {
                if (component.m_Destroyed) continue;
                if (active) component.Activate();
                else component.Deactivate();
            }

            foreach (var child in m_Transform.m_Children.ToArray())
            {
                if (child.gameObject.m_Active) child.gameObject.OnActiveInHierarchyChanged(active);
            }
        }

        internal void MoveToScene(Scene target)
        {
            m_Scene = target;
            foreach (var child in m_Transform.m_Children) child.gameObject.MoveToScene(target);
        }

        internal void AttachComponent(Component component)
        {
            component.m_GameObject = this;
            m_Components.Add(component);
        }

        internal void DetachComponent(Component component) => m_Components.Remove(component);

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            var component = AddComponentWithoutMessages(componentType);
            if ((object)component != null && activeInHierarchy) component.Activate();
            return component;
        }

        /// <summary>Finds the component type by its (full or short) name among the loaded assemblies.</summary>
        public Component AddComponent(string className)
        {
            // Unity marks AddComponent(string) as an obsolete error and throws
            // NotSupportedException if it is reached. This stub instead looks the type up by name
            // and adds it, and it logs an error and returns null when no matching type is found.
            var type = TypeLookup.FindType(className, typeof(Component));
            if (type == null)
            {
                Debug.LogError($"AddComponent: class '{className}' not found.");
                return null;
            }
            return AddComponent(type);
        }

        internal Component AddComponentWithoutMessages(Type componentType)
        {
            if (componentType == null) throw new ArgumentNullException(nameof(componentType));
            if (!typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract || componentType == typeof(Transform))
            {
                Debug.LogError($"AddComponent: '{componentType.FullName}' is not a component type that can be added.");
                return null;
            }

            if (Attribute.IsDefined(componentType, typeof(DisallowMultipleComponent), true))
            {
                foreach (var existing in m_Components)
                {
                    if (!existing.m_Destroyed && HasDisallowMultiple(existing.GetType(), componentType))
                    {
                        Debug.LogError($"Can't add component '{componentType.Name}' to {name} because it does not allow multiple instances of the same type.");
                        return null;
                    }
                }
            }

            var component = (Component)Activator.CreateInstance(componentType, true);
            AttachComponent(component);
            return component;
        }

        private static bool HasDisallowMultiple(Type existing, Type added)
        {
            for (var type = added; type != null && type != typeof(MonoBehaviour); type = type.BaseType)
            {
                if (type.IsDefined(typeof(DisallowMultipleComponent), false) && type.IsAssignableFrom(existing)) return true;
            }
            return false;
        }

        public Component GetComponent(Type type)
        {
            foreach (var component in m_Components)
            {
                if (!component.m_Destroyed && type.IsInstanceOfType(component)) return component;
            }
            return null;
        }

        public T GetComponent<T>()
        {
            foreach (var component in m_Components)
            {
                if (!component.m_Destroyed && component is T typed) return typed;
            }
            return default;
        }

        public Component GetComponent(string type)
        {
            foreach (var component in m_Components)
            {
                var componentType = component.GetType();
                if (!component.m_Destroyed && (componentType.Name == type || componentType.FullName == type)) return component;
            }
            return null;
        }

        public bool TryGetComponent(Type type, out Component component)
        {
            component = GetComponent(type);
            return (object)component != null;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public Component[] GetComponents(Type type)
        {
            var result = new List<Component>();
            foreach (var component in m_Components)
            {
                if (!component.m_Destroyed && type.IsInstanceOfType(component)) result.Add(component);
            }
            return result.ToArray();
        }

        public T[] GetComponents<T>()
        {
            var result = new List<T>();
            GetComponents(result);
            return result.ToArray();
        }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            foreach (var component in m_Components)
            {
                if (!component.m_Destroyed && component is T typed) results.Add(typed);
            }
        }

        /// <summary>This object's components and its children's, depth first; inactive children only if asked.</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var result = new List<T>();
            CollectInChildren(this, includeInactive, result);
            return result.ToArray();
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            var all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default;
        }

        private static void CollectInChildren<T>(GameObject gameObject, bool includeInactive, List<T> result)
        {
            if (!includeInactive && !gameObject.activeInHierarchy) return;
            foreach (var component in gameObject.m_Components)
            {
                if (!component.m_Destroyed && component is T typed) result.Add(typed);
            }
            foreach (var child in gameObject.m_Transform.m_Children)
            {
                CollectInChildren(child.gameObject, includeInactive, result);
            }
        }
    }
}
