// Stand-in for Unity's UnityEditor.SerializedObject: the serialized view of a UnityEngine.Object.
// Properties read and write the live target through the serializer's field rules; the state before
// the first write is kept so that ApplyModifiedProperties can register it with Undo.
using System;
using UnityEditor.StandIn;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    public class SerializedObject : IDisposable
    {
        readonly Object[] m_Targets;
        string m_SnapshotBeforeChange;
        internal bool m_Modified;

        public SerializedObject(Object obj)
        {
            m_Targets = new[] { obj };
            EngineBridge.Remember(obj);
        }

        public SerializedObject(Object[] objs)
        {
            m_Targets = objs ?? Array.Empty<Object>();
            foreach (var o in m_Targets) EngineBridge.Remember(o);
        }

        public Object targetObject => m_Targets.Length > 0 ? m_Targets[0] : null;

        public Object[] targetObjects => (Object[])m_Targets.Clone();

        public bool isEditingMultipleObjects => m_Targets.Length > 1;

        public bool hasModifiedProperties => m_Modified;

        internal PropertyNode Root => PropertyNode.CreateRoot(targetObject);

        public SerializedProperty GetIterator() => new SerializedProperty(this, Root);

        public SerializedProperty FindProperty(string propertyPath)
        {
            var node = PropertyNode.Resolve(Root, propertyPath);
            return node == null || node.Kind == NodeKind.Root ? null : new SerializedProperty(this, node);
        }

        /// <summary>Called by a SerializedProperty before it writes.</summary>
        internal void BeforeChange()
        {
            if (!m_Modified)
            {
                m_SnapshotBeforeChange = EngineBridge.TakeSnapshot(targetObject);
                m_Modified = true;
            }
        }

        public void Update()
        {
            // The properties read the live object, so there is nothing to fetch.
        }

        public void UpdateIfRequiredOrScript() => Update();

        public bool ApplyModifiedProperties() => Apply(true);

        public bool ApplyModifiedPropertiesWithoutUndo() => Apply(false);

        bool Apply(bool undo)
        {
            if (!m_Modified) return false;
            m_Modified = false;
            var target = targetObject;
            if (undo && target != null && m_SnapshotBeforeChange != null)
                Undo.RegisterSnapshot(target, m_SnapshotBeforeChange, "Modified Properties");
            m_SnapshotBeforeChange = null;
            if (target != null)
            {
                EditorUtility.SetDirty(target);
                Messages.Send(target, "OnValidate");
            }
            return true;
        }

        public void SetIsDifferentCacheDirty() { }

        public void Dispose() { }
    }
}
