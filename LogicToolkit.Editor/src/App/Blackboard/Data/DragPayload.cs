/*
 * Packages the variable being dragged into UI Toolkit drag data. Create fills the instance
 * returned by SingletonBase<DragPayload>.Instance() and attaches it to the drag arguments through
 * SetDragData. A drop target can then read the fields back through the getters, or turn them into
 * a VariableReferenceAssignor with ToSnapshot.
 */
using System;
using UnityEngine.UIElements;
using LogicToolkit;
using Metadata;
using Reflection;

namespace App.Blackboard.Data
{
    internal class DragPayload : DragDataHelper<DragPayload>
    {
        private UnityEngine.Object m_Object;
        private VariableSource m_VariableSource;
        private BlackboardSource m_BlackboardSource;
        private UniqueId m_Id;
        private long m_Timestamp;
        private Type m_ValueType;

        public static void Create(ref StartDragArgs args, UnityEngine.Object obj, VariableSource variableSource, BlackboardSource blackboardSource, UniqueId id, long timestamp, Type valueType)
        {
            // All six fields are assigned before SetDragData, so the payload is complete once it
            // is attached to the drag.
            DragPayload payload = SingletonBase<DragPayload>.Instance();
            payload.m_Object = obj;
            payload.m_VariableSource = variableSource;
            payload.m_BlackboardSource = blackboardSource;
            payload.m_Id = id;
            payload.m_Timestamp = timestamp;
            payload.m_ValueType = valueType;
            DragDataHelper<DragPayload>.SetDragData(ref args, payload);
        }

        public UnityEngine.Object GetObject() => m_Object;

        public VariableSource GetVariableSource() => m_VariableSource;

        public BlackboardSource GetBlackboardSource() => m_BlackboardSource;

        public UniqueId GetId() => m_Id;

        public long GetTimestamp() => m_Timestamp;

        public Type GetValueType() => m_ValueType;

        /// <summary>
        /// Builds a new assignor from the stored fields. The timestamp becomes VariableKey, the id
        /// becomes VariableUid, and the value type becomes TargetType.
        /// </summary>
        public VariableReferenceAssignor ToSnapshot()
        {
            return new VariableReferenceAssignor()
            {
                SourceKind = GetVariableSource(),
                BlackboardKind = GetBlackboardSource(),
                VariableUid = GetId(),
                VariableKey = GetTimestamp(),
                TargetType = GetValueType()
            };
        }
    }
}
