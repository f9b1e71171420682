/*
 * Serializable containers for copied graph content. GraphData holds an object reference, node
 * records and wires, and WireBundle holds one component's data with its wires.
 * SerializableObjectRef lets either keep a UnityEngine.Object across serialization: before
 * serializing it records a GlobalObjectId string for assets or an instance id otherwise, and on
 * first read it resolves the global id before the instance id.
 */
using JetBrains.Annotations;
using LogicToolkit;
using LogicToolkit.UnityEditorBridge;
using System;
using System.Collections.Generic;
using UnityEditor;
using UnityEngine;
using Object = UnityEngine.Object;

namespace PropertyDrawers
{
    [Serializable]
    struct SerializableObjectRef : ISerializationCallbackReceiver
    {
        /// <summary>
        /// The live object is not serialized, so after a load it is null until ResolvedObject looks
        /// it up.
        /// </summary>
        [NonSerialized]
        UnityEngine.Object m_Object;

        [SerializeField]
        int _InstanceId;

        [SerializeField]
        string _GlobalId;

        public UnityEngine.Object ResolvedObject
        {
            get
            {
                // Unity's null check also treats a destroyed object as null, so such a reference
                // is looked up again. If neither id resolves, null is returned and the lookup
                // repeats on the next read.
                if (m_Object == null)
                {
                    // try loading from GlobalObjectId
                    GlobalObjectId globalObjectId;
                    if (!string.IsNullOrEmpty(_GlobalId) && GlobalObjectId.TryParse(_GlobalId, out globalObjectId))
                    {
                        m_Object = GlobalObjectId.GlobalObjectIdentifierToObjectSlow(globalObjectId);
                        if (m_Object != null)
                        {
                            return m_Object;
                        }
                    }

                    if (_InstanceId != 0)
                    {
                        m_Object = EditorUtility.InstanceIDToObject(_InstanceId);
                        if (m_Object != null)
                        {
                            return m_Object;
                        }
                    }
                }

                return m_Object;
            }
            set => m_Object = value;
        }

        public SerializableObjectRef(Object obj)
        {
            m_Object = obj;
            _InstanceId = 0;
            // A new reference holds only the live object; OnBeforeSerialize fills in the ids.
            _GlobalId = string.Empty;
        }

        #region ISerializationCallbackReceiver Members

        void ISerializationCallbackReceiver.OnAfterDeserialize()
        {
        }

        void ISerializationCallbackReceiver.OnBeforeSerialize()
        {
            // Both ids are cleared first, so at most one is stored, and a null object stores
            // neither.
            _InstanceId = 0;
            _GlobalId = string.Empty;
            if (m_Object == null)
            {
                return;
            }

            var globalId = UnityEditor.GlobalObjectId.GetGlobalObjectIdSlow(ResolvedObject);
            // An identifierType of 0 or an empty asset GUID means the object has no asset-backed
            // id, so the instance id is stored. That id resolves only while the object still
            // exists in the current editor session.
            if (globalId.identifierType == 0 || globalId.assetGUID.Empty())
            {
                // not an asset
                _InstanceId = m_Object.GetInstanceID();
            }
            else
            {
                _GlobalId = globalId.ToString();
            }
        }

        #endregion

        public static implicit operator UnityEngine.Object(SerializableObjectRef reference)
        {
            return reference.ResolvedObject;
        }

        public static implicit operator SerializableObjectRef(UnityEngine.Object obj)
        {
            return new SerializableObjectRef(obj);
        }
    }

    [Serializable]
    class SerializedWire
    {
        public bool Self;
        public long OwnerId;
        public string PortPropertyPath;
        public long RefId;

        [SerializeReference]
        public Wire Wire;
    }

    [Serializable]
    partial class GraphData
    {
        public SerializableObjectRef Obj;
        public List<Internal.NodeRecord> Nodes;
        public List<SerializedWire> Wires;


        /// <summary>
        /// Lists start empty rather than null.
        /// </summary>
        public GraphData()
        {
            Obj = default;
            Nodes = new List<Internal.NodeRecord>();
            Wires = new List<SerializedWire>();
        }
    }

    [Serializable]
    class WireBundle
    {
        public SerializableObjectRef Obj = default;
        public Internal.NodeComponentData ComponentData;
        public List<SerializedWire> Wires = new List<SerializedWire>();
    }
}
