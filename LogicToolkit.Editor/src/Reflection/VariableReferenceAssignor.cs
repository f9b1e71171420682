/*
 * Writes a reference to one chosen variable into matching serialized fields, either a variable
 * reference itself or a node type that holds one. MatchField decides which fields fit;
 * TryResolveSerializedType fills the node's port or input with an instance for TargetType and
 * redirects to its inner variable reference; TryAssignProperty then writes the source, blackboard,
 * variable ID and key and, for an external blackboard, the player. The public fields must be set
 * before these run.
 */
using System;
using System.Reflection;
using LogicToolkit;
using LogicToolkit.Editors;
using LogicToolkit.UnityEditorBridge.Extensions;
using Localization;
using Metadata;
using UnityEditor;
using UnityEngine;

namespace Reflection
{
    internal class VariableReferenceAssignor : FieldAssignor
    {
        /// <summary>
        /// Settings written into the reference by TryAssignProperty.
        /// </summary>
        public VariableSource SourceKind = VariableSource.Blackboard;
        public BlackboardSource BlackboardKind = BlackboardSource.Root;
        public UniqueId VariableUid = UniqueId.Empty;
        public long VariableKey;
        public UnityEngine.Object ContextObject;
        public LogicPlayerBase Player;
        /// <summary>
        /// Value type of the variable; it filters generic references and sets the generic argument
        /// of the port or input created for a node.
        /// </summary>
        public Type TargetType;

        /// <summary>
        /// Always reports false, whatever the settings hold.
        /// </summary>
        internal override bool IsAssigned()
        {
            return false;
        }

        /// <summary>
        /// Example: for VariableReference&lt;T&gt;, T = object with TargetType float gives Found,
        /// while T = int with TargetType float gives NotAssignable.
        /// </summary>
        private protected override FieldAssignor.FoundType MatchField(Type sourceType, FieldInfo sourceField)
        {
            if (sourceType == typeof(VariableReference)
                || sourceType == typeof(GetVariableCompute)
                || sourceType == typeof(SetVariableAction)
                || sourceType == typeof(ChangeVariableEvent))
            {
                return FieldAssignor.FoundType.Found;
            }

            if (TypeUtility.IsImplementedTo(typeof(VariableReference<>), sourceType))
            {
                Type valueType = TypeUtility.FindFirstGenericTypeArgument(sourceType, typeof(VariableReference<>), true);
                if (valueType.IsAssignableFrom(TargetType))
                {
                    return FieldAssignor.FoundType.Found;
                }
                else
                {
                    return FieldAssignor.FoundType.NotAssignable;
                }
            }
            return FieldAssignor.FoundType.DifferentType;
        }

        private protected override bool TryResolveSerializedType(ref Type sourceType, ref SerializedProperty sourceProperty)
        {
            // A plain or fitting generic reference needs no redirect; a generic one whose argument
            // does not fit falls through and ends with false.
            if (sourceType == typeof(VariableReference))
            {
                return true;
            }

            if (TypeUtility.IsImplementedTo(typeof(VariableReference<>), sourceType))
            {
                Type valueType = TypeUtility.FindFirstGenericTypeArgument(sourceType, typeof(VariableReference<>), true);
                if (valueType.IsAssignableFrom(TargetType))
                {
                    return true;
                }
            }

            // The port is replaced before sourceProperty is redirected, since afterwards it points
            // at the inner reference; the new sourceType lets TryAssignProperty accept the
            // redirected property.
            if (sourceType == typeof(GetVariableCompute))
            {
                var property = sourceProperty.FindPropertyRelative(GetVariableCompute.DataPortPropertyName());
                var actionType = typeof(OutputDataPort<>).MakeGenericType(new[] { TargetType });
                property.managedReferenceValue = Activator.CreateInstance(actionType);
                sourceProperty = sourceProperty.FindPropertyRelative(GetVariableCompute.GetVariablePropertyName());
                sourceType = typeof(VariableReference);
                return true;
            }
            else if (sourceType == typeof(ChangeVariableEvent))
            {
                var property = sourceProperty.FindPropertyRelative(StringTable.GetString130());
                var actionType = typeof(OutputDataPort<>).MakeGenericType(new[] { TargetType });
                property.managedReferenceValue = Activator.CreateInstance(actionType);
                sourceProperty = sourceProperty.FindPropertyRelative(StringTable.GetString555());
                sourceType = typeof(VariableReference);
                return true;
            }
            else if (sourceType == typeof(SetVariableAction))
            {
                var property = sourceProperty.FindPropertyRelative(SetVariableAction.DataPropertyName());
                var actionType = InputFieldUtility.GetInputFieldType(TargetType);
                property.managedReferenceValue = Activator.CreateInstance(actionType);
                sourceProperty = sourceProperty.FindPropertyRelative(SetVariableAction.GetVariablePropertyName());
                sourceType = typeof(VariableReference);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Broader than ObjectFieldAssignor's version: input fields and Unity objects also report
        /// true.
        /// </summary>
        private protected override bool IsAssignableType(Type sourceType)
        {
            if (sourceType.IsPrimitive
                    || sourceType == typeof(string)
                    || typeof(Core.ManagedReferenceHolder).IsAssignableFrom(sourceType)
                    || typeof(PortBase).IsAssignableFrom(sourceType)
                    || TypeUtility.IsImplementedTo(typeof(Internal.IValueSource<>), sourceType)
                    || typeof(InputFieldBase).IsAssignableFrom(sourceType)
                    || typeof(UnityEngine.Object).IsAssignableFrom(sourceType))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only VariableReference types are written; anything else returns false without touching
        /// the property.
        /// </summary>
        private protected override bool TryAssignProperty(Type sourceType, SerializedProperty sourceProperty, bool sourceBeginProperty)
        {
            if (!typeof(VariableReference).IsAssignableFrom(sourceType))
            {
                return false;
            }

            VariableReferenceProperty traverser = new VariableReferenceProperty(sourceProperty);
            // A live LogicPlayer context is replaced by its Asset; Unity's bool conversion skips
            // destroyed players and leaves ContextObject as is.
            UnityEngine.Object graphPrefabProperty = ContextObject;
            if (graphPrefabProperty is LogicPlayer logicPlayer && logicPlayer)
            {
                graphPrefabProperty = logicPlayer.Asset;
            }

            traverser.Set(SourceKind, BlackboardKind, VariableUid, VariableKey, graphPrefabProperty);
            // An external blackboard also needs the player object, written into the value property
            // of the reference's target property.
            if (SourceKind == VariableSource.Blackboard && BlackboardKind == BlackboardSource.External && Player)
            {
                var valueProperty = InputFieldProperty.GetValueProperty(traverser.targetProperty);
                valueProperty.objectReferenceValue = Player;
            }

            return true;
        }
    }
}
