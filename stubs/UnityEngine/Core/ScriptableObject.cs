// Stand-in for Unity's UnityEngine.ScriptableObject: a data object; CreateInstance runs Awake and OnEnable.
using System;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        internal bool m_EnabledState;

        /// <summary>
        /// Unity logs a warning when a ScriptableObject is made with new rather than
        /// CreateInstance. This empty constructor logs nothing and runs no Awake or OnEnable.
        /// </summary>
        public ScriptableObject()
        {
        }

        public static ScriptableObject CreateInstance(Type type)
        {
            var instance = CreateInstanceWithoutMessages(type);
            if ((object)instance != null) instance.AwakeAndEnable();
            return instance;
        }

        public static ScriptableObject CreateInstance(string className)
        {
            var type = TypeLookup.FindType(className, typeof(ScriptableObject));
            if (type == null)
            {
                Debug.LogError($"Instance of {className} couldn't be created because there is no script with that name.");
                return null;
            }
            return CreateInstance(type);
        }

        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        internal static ScriptableObject CreateInstanceWithoutMessages(Type type)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));
            if (!typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAbstract || type.ContainsGenericParameters)
            {
                Debug.LogError($"Instance of {type.FullName} couldn't be created: it is abstract, generic or not a ScriptableObject.");
                return null;
            }
            return (ScriptableObject)Activator.CreateInstance(type, true);
        }

        internal void AwakeAndEnable()
        {
            Messages.Send(this, "Awake");
            if (m_Destroyed || m_EnabledState) return;
            m_EnabledState = true;
            Messages.Send(this, "OnEnable");
        }

        internal void Disable()
        {
            if (!m_EnabledState) return;
            m_EnabledState = false;
            Messages.Send(this, "OnDisable");
        }
    }
}
