/*
 * Wraps an event interface asset as a field assignor that matches no field, assigns no property,
 * never reports itself as assigned, and accepts every type, so the stored asset is its only data.
 */
using System;
using System.Reflection;
using UnityEditor;
using LogicToolkit;
using LogicToolkit.Editors;

namespace Reflection
{
    internal class EventInterfaceFieldAssignor : FieldAssignor
    {
        public readonly EventInterfaceAsset eventInterface;

        public EventInterfaceFieldAssignor(EventInterfaceAsset eventInterface)
        {
            this.eventInterface = eventInterface;
        }

        internal override bool IsAssigned()
        {
            return false;
        }

        private protected override FoundType MatchField(Type type, FieldInfo field)
        {
            return FoundType.NotAssignable;
        }

        /// <summary>
        /// Every type is accepted, yet MatchField rejects each field, so no field is ever matched.
        /// </summary>
        private protected override bool IsAssignableType(Type type)
        {
            return true;
        }

        private protected override bool TryAssignProperty(Type type, SerializedProperty property, bool assign)
        {
            return false;
        }
    }
}
